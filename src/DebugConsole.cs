/*
 * Mirrors Unity log output into a UI Text while the component is enabled, subscribing in OnEnable
 * and unsubscribing in OnDisable. Errors, exceptions and plain logs are appended as colored rich
 * text; other log types add nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugConsole : MonoBehaviour
{
    public Text consoleText;

    string consoleString;

    private void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    void HandleLog(string message, string stackTrace, LogType type)
    {
        switch (type)
        {
            case LogType.Error:
                consoleString += "\n<color='red'>" + message + "</color>\n";
                break;

            case LogType.Exception:
                consoleString += "\n<color='brown'>" + message + "</color>\n";
                break;

            case LogType.Log:
                consoleString += "\n<color='white'>" + message + "</color>\n";
                break;
        }

        // The whole accumulated string is reassigned on every message.
        consoleText.text = consoleString;
    }

    public void ClearLog()
    {
        consoleString = string.Empty;
        consoleText.text = consoleString;
    }
}
