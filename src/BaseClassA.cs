/*
 * Unity component holding an int and a string set by its constructor, with a method that logs them
 * and two test methods that subclasses can hide or override.
 */
using UnityEngine;

public class BaseClassA : MonoBehaviour
{

    protected int testIntOne;    
    protected string testStringOne;

    public BaseClassA(int a, string b)
    {
        testIntOne = a;        
        testStringOne = b;
    }
    public void DisplayBaseValue()
    {
        Debug.Log("Int Base: " +  testIntOne);        
        Debug.Log("String Base: " + testStringOne);        
    }

    public void TestFunctionOne()
    {
        Debug.Log("Base Class test function one !");
    }
    /// <summary>
    /// Virtual, so a call through a BaseClassA reference runs the subclass override, unlike
    /// TestFunctionOne.
    /// </summary>
    public virtual void TestVirtualFunctionOne()
    {
        Debug.Log("Base Class test VIRTUAL function one !");
    }

}
