// Stand-in for the Facebook SDK for Unity (Facebook.Unity), written for this project: not the real SDK.
// Delegates and the HTTP method enum that the game's callers use.

namespace Facebook.Unity
{
    /// <summary>Called once FB.Init has finished.</summary>
    public delegate void InitDelegate();

    /// <summary>Called when the SDK would hide or show the game (never, in this stand-in).</summary>
    public delegate void HideUnityDelegate(bool isUnityShown);

    /// <summary>Callback that receives the result of an FB call.</summary>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>HTTP method of a Graph API call.</summary>
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }
}
