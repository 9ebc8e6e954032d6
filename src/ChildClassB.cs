/*
 * Same layout as ChildClassA with its own log messages: the last two constructor arguments go to
 * the base, the first two stay here.
 */
using UnityEngine;

public class ChildClassB : BaseClassA
{

    public int childIntOne;
    public string childStringOne;

    public ChildClassB(int a, string b, int c, string d) : base (c,d)
    {
        childIntOne = a;
        childStringOne = b;
    }
    public void PrintValues()
    {
        Debug.Log("Int B: " + childIntOne);        
        Debug.Log("String B: " + childStringOne);        
    }

    public override void TestVirtualFunctionOne()
    {
        Debug.Log("Child B overridden VIRTUAL function !");
    }

    /// <summary>
    /// Only calls made on a ChildClassB-typed reference reach this; through BaseClassA the base
    /// method runs.
    /// </summary>
    public new void TestFunctionOne()
    {
        Debug.Log("Child B Class test function one !");
    }
}
