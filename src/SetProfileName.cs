using UnityEngine;
using UnityEngine.UI;

public class SetProfileName : MonoBehaviour
{
    public Text profilenameText;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        // Copies the displayed name into the field each time it is shown.
        GetComponent<InputField>().text = profilenameText.text;
    }
}
