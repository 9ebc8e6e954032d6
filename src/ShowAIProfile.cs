/*
 * Shows the profile panel and fills its name and picture from the "My" text and image.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowAIProfile : MonoBehaviour
{
    public GameObject ProfileObject;
    public Image ProfileImage;
    public Text NameText;

    public Image MyProfileImage;
    public Text MyNameText;

    public void ShowProfile()
    {
        ProfileObject.SetActive(true);
        NameText.text = MyNameText.text;
        ProfileImage.sprite = MyProfileImage.sprite;
    }
}
