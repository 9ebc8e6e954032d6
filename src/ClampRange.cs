using UnityEngine;

public class ClampRange
{
    public ClampRange()
    {
    }



    /// <summary>
    /// Linear remap of valChanging from the fromMin..fromMax range onto the
    /// toMin..toMax range. The result is not limited to the range, e.g. (0,10,0,100,15)
    /// gives 150. Equal input bounds divide by zero.
    /// </summary>
    public static float Clamp(float fromMin, float fromMax, float toMin, float toMax, float valChanging)
    {
        return (valChanging - fromMin) / (fromMax - fromMin) * (toMax - toMin) + toMin;

    }


}
