using UnityEngine;

public class ClampRange
{
    public ClampRange()
    {
    }



    /// <summary>
    /// Linear remap of valChanging from the INITIAL_VALUE..FINAL_VALUE range onto the
    /// initial_value..final_val range. The result is not limited to the range, e.g. (0,10,0,100,15)
    /// gives 150. Equal input bounds divide by zero.
    /// </summary>
    public static float Clamp(float INITIAL_VALUE, float FINAL_VALUE, float initial_value, float final_val, float valChanging)
    {
        return (valChanging - INITIAL_VALUE) / (FINAL_VALUE - INITIAL_VALUE) * (final_val - initial_value) + initial_value;

    }


}
