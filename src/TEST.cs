/*
 * Schedules two log messages on Start through a delay coroutine, at 2 and 4 seconds, and also
 * holds three standalone array helpers: a descending bubble sort that logs its result, a duplicate
 * check over the values field, and a scan that returns the indices of running-maximum values.
 * Start runs only the two delayed calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TEST : MonoBehaviour
{
    int[] values = new int[] { 2, 2, 7, 8, 9, 3, 4} ;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(Delay(Function,2));
        StartCoroutine(Delay(FunctionTwo,4));
    }

    /// <summary>
    /// Sorts in place into descending order: each of Length passes swaps neighbours whose left
    /// value is smaller, then every element is logged. Example: {2,7,3} becomes {7,2,3}, then
    /// {7,3,2}, in the first pass.
    /// </summary>
    void BubbleSort(int[] _array)
    {
        int temp = 0;
        for(int k = 0 ; k < _array.Length ; k++)
        {
            for(int i = 0 ; i < _array.Length - 1 ; i++)
            {
                if(_array[i] < _array[i+1])
                {
                    temp = _array[i + 1];
                    _array[i + 1] = _array[i];
                   _array[i] = temp;
                }
            }
        }

        for(int i = 0; i < _array.Length ; i++)
        {
            Debug.Log(_array[i]);
        }
    }

    /// <summary>
    /// Compares every pair i &lt; j and returns at the first equal pair; with the field's data the
    /// first two entries (2, 2) already match.
    /// </summary>
    bool CheckForPairs()
    {
        for(int i = 0 ; i < values.Length ; i++)

        {
            for(int j = i + 1 ; j < values.Length ; j++)
            {
                if(values[i] == values[j])
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A value at least as large as the last accepted one is appended; a new value restarts the
    /// index list, a repeated one adds to it. For the values field it returns [4]. An empty array
    /// throws at _values[0].
    /// </summary>
    List<int> CheckForHighestNumbers(int[] _values)
    {
        int temp = 0;

        List<int> maxValues = new List<int>();
        List<int> highestIndices = new List<int>();

        maxValues.Add(_values[0]);
        highestIndices.Add(0);

        for(int i = 1; i < _values.Length ; i ++)
        {
            if(maxValues[maxValues.Count - 1] <= _values[i])
            {
                temp = _values[i];
                if(!maxValues.Contains(temp))
                {
                    highestIndices.Clear();
                    highestIndices.Add(i);
                }
                else
                {
                    highestIndices.Add(i);
                }
                maxValues.Add(_values[i]);
            }
        }

        return highestIndices;

    }

    void Function()
    {
        Debug.Log("FUCTION ONE");
    }

    void FunctionTwo()
    {
        Debug.Log("FUCTION Two");
    }

    /// <summary>
    /// Waits _delay seconds of scaled game time, then calls method; both of Start's coroutines run
    /// side by side, so FunctionTwo logs about 2 seconds after Function.
    /// </summary>
    IEnumerator Delay(Action method,float _delay)
    {
        yield return new WaitForSeconds(_delay);
        method();
    }
}
