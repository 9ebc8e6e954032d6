using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of a chat window: received lines are appended to chatText; each network sends in its own way.
/// </summary>
public abstract class Chat : MonoBehaviour
{
    public Text chatText;

    public void AddMessage(string message)
    {
        chatText.text += message + "\n";
    }

    public abstract void SendMessage(InputField input);
}
