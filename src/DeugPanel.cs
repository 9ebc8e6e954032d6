/*
 * Shows an incoming float in the chips label and stores it as the shared initial chip count.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeugPanel : MonoBehaviour
{
    public Text ChipsCount;
    #region INIT
    private void Start()
    {

    }
    #endregion

    #region SLIDER_FOR_TESTING
    public void UpdateChipsSliderText(float val)
    {
        ChipsCount.text = val + " Chips";
        // The cast truncates toward zero, so 12.7 stores 12 while the label still shows 12.7.
        CentralVariables.INITIAL_CHIPS_COUNT= (int)val;
    }

    #endregion
}
