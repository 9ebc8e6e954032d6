/*
 * Subclass that hands its third and fourth constructor arguments to BaseClassA and keeps the first
 * two, which PrintValues logs.
 */
using UnityEngine;

public class ChildClassA : BaseClassA
{

    public int childIntOne;
    public string childStringOne;

    public ChildClassA(int a, string b, int c, string d) : base(c,d)
    {
        childIntOne = a;
        childStringOne = b;
    } 
    public void PrintValues()
    {
        Debug.Log("Int A: " + childIntOne);        
        Debug.Log("String A: " + childStringOne);        
    }

    public override void TestVirtualFunctionOne()
    {
        Debug.Log("Child A overridden VIRTUAL function !");
    }

    /// <summary>
    /// Hides rather than overrides: a call through a BaseClassA reference still runs the base
    /// version.
    /// </summary>
    public new void TestFunctionOne()
    {
        Debug.Log("Child A Class test function one !");
    }

}
