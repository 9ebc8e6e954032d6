/*
 * Colours the Image on the same GameObject green while InGameInvitesManaget reports a connection
 * and red otherwise, checked every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotonConnectionStatus : MonoBehaviour
{
    private Image connectionStatusSprite;

    private void Start()
    {
        connectionStatusSprite = GetComponent<Image>();
    }

    private void Update()
    {
        if (InGameInvitesManaget.Instance.IsConnected)
        {
            connectionStatusSprite.color = Color.green;
        }
        else
        {
            connectionStatusSprite.color = Color.red;
        }
    }
}
