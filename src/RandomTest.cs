/*
 * Appends to important.txt in the data folder: a label on Start, then one random number per
 * PribntRandom call, with the line ended and the file closed on quit.
 */
using System;
using System.IO;
using UnityEngine;

public class RandomTest : MonoBehaviour
{
    private System.Random random;
    private StreamWriter writer;

    private void Start()
    {
        random = new System.Random();
        writer = new StreamWriter(Application.dataPath + "/important.txt", true);
        writer.Write("RandomNumbers: ");
    }

    public void PribntRandom()
    {
        // The upper bound is exclusive, so numbers run from 100000 to 999998.
        int num = random.Next(100000, 999999);
        writer.Write(num + " ");
        Debug.Log(num);
    }

    private void OnApplicationQuit()
    {
        writer.WriteLine(" ");
        
        writer.Close();
        // Clearing the writer tells OnDestroy the file is already closed.
        writer = null;
    }

    private void OnDestroy()
    {
        // Destroyed before quitting (e.g. on a scene load): the file is closed here instead.
        if (writer != null) OnApplicationQuit();
    }
}
