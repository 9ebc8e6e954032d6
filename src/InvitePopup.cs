using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup for a received room invite: shows the invite's text and joins its room when accepted.
/// </summary>
public class InvitePopup : MonoBehaviour
{
    public string roomName;
    public Text invitationText;

    public void AcceptInvite()
    {
        InGameInvitesManaget.Instance.Accept(roomName);
    }
}
