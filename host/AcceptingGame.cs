// The builder of "AcceptingGame", the scene that InGameInvitesManaget.Accept shows for two seconds
// after an invite is accepted, before it loads ConnectionScene (which joins the invite's room). It
// holds no scripts: a Canvas (where an invite popup would go) with its message.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildAcceptingGame()
    {
        var canvas = Make<Canvas>("Canvas").transform;
        Make<Text>("AcceptingText", canvas).text = "Joining the game...";
    }
}
