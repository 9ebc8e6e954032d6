// Stand-in for the Facebook SDK for Unity (Facebook.Unity), written for this project: not the real SDK.
// The signed-in user's token: a made-up string, checked by nobody.

using System.Collections.Generic;

namespace Facebook.Unity
{
    public sealed class AccessToken
    {
        internal AccessToken(string userId, string tokenString, IEnumerable<string> permissions)
        {
            UserId = userId;
            TokenString = tokenString;
            Permissions = new List<string>(permissions ?? new List<string>());
        }

        /// <summary>Token of the signed-in user, or null when nobody is signed in.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        /// <summary>The user's id (the part of FB_USER before the colon).</summary>
        public string UserId { get; private set; }

        /// <summary>"standin-token-" followed by the user id.</summary>
        public string TokenString { get; private set; }

        /// <summary>The permissions asked for at login.</summary>
        public IEnumerable<string> Permissions { get; private set; }
    }
}
