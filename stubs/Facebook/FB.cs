// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB), written for this project: not the real SDK.
// A sign-in service driven by settings in the environment; nothing leaves this machine.
//   FB_USER         "id:First Last": who signs in; unset means every login is cancelled.
//   FB_PICTURE_URL  the profile picture URL that "/me?fields=picture..." answers with.
//   FB_FRIENDS      comma-separated ids the app request "dialog" sends to; unset means cancelled.
// Every callback runs before the call returns.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        private static int requestCount;
        private static HideUnityDelegate hideUnityCallback;

        /// <summary>True once FB.Init has run.</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>True while a user is signed in.</summary>
        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>Always succeeds and calls onInitComplete at once.</summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            // The game is never hidden here, so onHideUnity is kept but never called.
            hideUnityCallback = onHideUnity;
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>Logs the app activation event.</summary>
        public static void ActivateApp()
        {
            UnityEngine.Debug.Log("FB.ActivateApp (stand-in): app activated");
        }

        /// <summary>
        /// Signs in the FB_USER user with the asked permissions; with FB_USER unset the login comes
        /// back cancelled and nobody is signed in.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            List<string> asked = permissions == null ? new List<string>() : permissions.ToList();
            StandInUser user = StandInUser.FromSetting();
            StandInResult result;
            if (user == null)
            {
                AccessToken.CurrentAccessToken = null;
                UnityEngine.Debug.Log("FB.LogInWithReadPermissions (stand-in): cancelled, FB_USER is not set");
                result = StandInResult.Cancel();
            }
            else
            {
                var token = new AccessToken(user.Id, "standin-token-" + user.Id, asked);
                AccessToken.CurrentAccessToken = token;
                UnityEngine.Debug.Log("FB.LogInWithReadPermissions (stand-in): signed in as " + user.Id + " (" + user.FullName + ") with " + string.Join(",", asked));
                result = StandInResult.Success(new Dictionary<string, object>
                {
                    { "user_id", token.UserId },
                    { "access_token", token.TokenString },
                    { "permissions", asked },
                    { "granted_permissions", asked },
                    { "declined_permissions", new List<string>() },
                });
            }

            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Answers Graph queries on the signed-in user: "/me" (or "/" + the user's id) with the
        /// fields id, first_name, last_name, name and picture (modifiers such as .width(200) are
        /// honoured for width and height). Anything else comes back with Error set.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            StandInResult result = Answer(query, method);
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// The app request dialog: "sends" to the ids in FB_FRIENDS (at most maxRecipients of them
        /// when that is above 0); with FB_FRIENDS unset or empty the dialog comes back cancelled.
        /// </summary>
        public static void AppRequest(
            string message,
            IEnumerable<object> filters = null,
            int? maxRecipients = null,
            string data = "",
            string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            string filterText = filters == null ? "" : string.Join(",", filters.Select(f => Convert.ToString(f)));
            string setting = Environment.GetEnvironmentVariable("FB_FRIENDS");
            List<string> friends = (setting ?? "")
                .Split(',')
                .Select(id => id.Trim())
                .Where(id => id.Length > 0)
                .ToList();
            if (maxRecipients.HasValue && maxRecipients.Value > 0 && friends.Count > maxRecipients.Value)
            {
                friends = friends.Take(maxRecipients.Value).ToList();
            }

            StandInResult result;
            if (friends.Count == 0)
            {
                UnityEngine.Debug.Log("FB.AppRequest (stand-in): title \"" + title + "\", message \"" + message + "\", data \"" + data
                    + "\", filters [" + filterText + "], maxRecipients " + maxRecipients + ": cancelled, FB_FRIENDS is not set");
                result = StandInResult.Cancel();
            }
            else
            {
                requestCount++;
                string requestId = "standin-request-" + requestCount;
                UnityEngine.Debug.Log("FB.AppRequest (stand-in): title \"" + title + "\", message \"" + message + "\", data \"" + data
                    + "\", filters [" + filterText + "], maxRecipients " + maxRecipients + ": sent " + requestId + " to " + string.Join(",", friends));
                result = StandInResult.Request(requestId, friends);
            }

            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>Logs the link that would be shared and answers with a plain success.</summary>
        public static void ShareLink(
            Uri contentURL = null,
            string contentTitle = "",
            string contentDescription = "",
            FacebookDelegate<IShareResult> callback = null)
        {
            UnityEngine.Debug.Log("FB.ShareLink (stand-in): " + contentURL + " title \"" + contentTitle + "\" description \"" + contentDescription + "\"");
            if (callback != null)
            {
                callback(StandInResult.Success(new Dictionary<string, object> { { "success", true } }));
            }
        }

        /// <summary>Calls that exist only on phones.</summary>
        public static class Mobile
        {
            /// <summary>Logs the invite that would be shown and answers with a plain success.</summary>
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                UnityEngine.Debug.Log("FB.Mobile.AppInvite (stand-in): link " + appLinkUrl + " preview " + previewImageUrl);
                if (callback != null)
                {
                    callback(StandInResult.Success(new Dictionary<string, object> { { "didComplete", true } }));
                }
            }
        }

        private static StandInResult Answer(string query, HttpMethod method)
        {
            if (method != HttpMethod.GET)
            {
                return StandInResult.Failure("stand-in Graph API answers GET only, not " + method + " " + query);
            }

            AccessToken token = AccessToken.CurrentAccessToken;
            StandInUser user = StandInUser.FromSetting();
            if (token == null || user == null || user.Id != token.UserId)
            {
                return StandInResult.Failure("stand-in Graph API: no user is signed in (log in with FB_USER set first)");
            }

            string path = query ?? "";
            string queryString = "";
            int questionMark = path.IndexOf('?');
            if (questionMark >= 0)
            {
                queryString = path.Substring(questionMark + 1);
                path = path.Substring(0, questionMark);
            }
            path = path.Trim('/');
            if (path != "me" && path != user.Id)
            {
                return StandInResult.Failure("stand-in Graph API does not answer \"" + query + "\"");
            }

            string fields = null;
            foreach (string pair in queryString.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0 && Uri.UnescapeDataString(pair.Substring(0, equals)) == "fields")
                {
                    fields = Uri.UnescapeDataString(pair.Substring(equals + 1));
                }
            }
            // Without a fields list Graph answers with the name and the id.
            List<string> fieldList = fields == null ? new List<string> { "name" } : SplitFields(fields);

            var answer = new Dictionary<string, object>();
            foreach (string field in fieldList)
            {
                string name = FieldName(field);
                switch (name)
                {
                    case "id":
                        answer["id"] = user.Id;
                        break;
                    case "first_name":
                        answer["first_name"] = user.FirstName;
                        break;
                    case "last_name":
                        answer["last_name"] = user.LastName;
                        break;
                    case "name":
                        answer["name"] = user.FullName;
                        break;
                    case "picture":
                        string url = Environment.GetEnvironmentVariable("FB_PICTURE_URL");
                        if (string.IsNullOrEmpty(url))
                        {
                            return StandInResult.Failure("stand-in Graph API: FB_PICTURE_URL is not set, so there is no picture");
                        }
                        var pictureData = new Dictionary<string, object>();
                        long size;
                        if (TryModifier(field, "height", out size))
                        {
                            pictureData["height"] = size;
                        }
                        if (TryModifier(field, "width", out size))
                        {
                            pictureData["width"] = size;
                        }
                        pictureData["is_silhouette"] = false;
                        pictureData["url"] = url;
                        answer["picture"] = new Dictionary<string, object> { { "data", pictureData } };
                        break;
                    default:
                        return StandInResult.Failure("stand-in Graph API does not know the field \"" + name + "\" in \"" + query + "\"");
                }
            }
            // Graph always adds the id of the object asked about.
            answer["id"] = user.Id;
            return StandInResult.Success(answer);
        }

        /// <summary>Splits "a,b.width(1){c,d}" at the top-level commas only.</summary>
        private static List<string> SplitFields(string fields)
        {
            var list = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i <= fields.Length; i++)
            {
                char c = i < fields.Length ? fields[i] : ',';
                if (c == '(' || c == '{')
                {
                    depth++;
                }
                else if (c == ')' || c == '}')
                {
                    depth--;
                }
                else if (c == ',' && depth <= 0)
                {
                    string field = fields.Substring(start, i - start).Trim();
                    if (field.Length > 0)
                    {
                        list.Add(field);
                    }
                    start = i + 1;
                }
            }
            return list;
        }

        private static string FieldName(string field)
        {
            int end = field.IndexOfAny(new[] { '.', '(', '{' });
            return (end < 0 ? field : field.Substring(0, end)).Trim();
        }

        /// <summary>Reads a modifier such as ".width(200)" from a field.</summary>
        private static bool TryModifier(string field, string modifier, out long value)
        {
            value = 0;
            string marker = "." + modifier + "(";
            int at = field.IndexOf(marker, StringComparison.Ordinal);
            if (at < 0)
            {
                return false;
            }
            int from = at + marker.Length;
            int close = field.IndexOf(')', from);
            return close > from && long.TryParse(field.Substring(from, close - from), out value);
        }

        /// <summary>The user named by FB_USER ("id:First Last").</summary>
        private sealed class StandInUser
        {
            public string Id;
            public string FirstName;
            public string LastName;

            public string FullName
            {
                get { return LastName.Length == 0 ? FirstName : FirstName + " " + LastName; }
            }

            /// <summary>Null when FB_USER is unset or has no id.</summary>
            public static StandInUser FromSetting()
            {
                string setting = Environment.GetEnvironmentVariable("FB_USER");
                if (string.IsNullOrWhiteSpace(setting))
                {
                    return null;
                }

                int colon = setting.IndexOf(':');
                string id = (colon < 0 ? setting : setting.Substring(0, colon)).Trim();
                string fullName = colon < 0 ? "" : setting.Substring(colon + 1).Trim();
                if (id.Length == 0)
                {
                    return null;
                }
                if (fullName.Length == 0)
                {
                    // No name given: the id stands in for the first name.
                    fullName = id;
                }

                int space = fullName.IndexOf(' ');
                return new StandInUser
                {
                    Id = id,
                    FirstName = space < 0 ? fullName : fullName.Substring(0, space),
                    LastName = space < 0 ? "" : fullName.Substring(space + 1).Trim(),
                };
            }
        }
    }
}
