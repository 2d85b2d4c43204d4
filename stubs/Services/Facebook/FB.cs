// Stand-in for the Facebook SDK for Unity's FB (sign-in service replaced by a local stand-in).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Signs in the one local user of <see cref="StandInFacebook"/> and answers the Graph calls the
    /// game makes (me, me/friends, {id}/picture) from that user. Callbacks run at once on the
    /// caller's thread.
    /// </summary>
    public static class FB
    {
        private const int DefaultPictureSize = 50;
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(60);

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get
            {
                var token = AccessToken.CurrentAccessToken;
                return token != null && token.ExpirationTime > DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Unlike the real SDK, which loads asynchronously before it calls back, this stub only
        /// sets the flag and calls back at once, with no app id or network step.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// No login dialog appears: the stub signs in the local user, grants every requested
        /// permission and never reports a cancel, which the real SDK can.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            CheckInitialized();
            var userId = StandInFacebook.LocalUserId;
            var token = AccessToken.CurrentAccessToken;
            if (token == null || token.UserId != userId || token.ExpirationTime <= DateTime.UtcNow)
            {
                token = new AccessToken(Guid.NewGuid().ToString("N"), userId, DateTime.UtcNow.Add(TokenLifetime));
                AccessToken.CurrentAccessToken = token;
            }
            var granted = new List<object>();
            if (permissions != null)
            {
                foreach (var permission in permissions)
                {
                    granted.Add(permission);
                }
            }
            var values = new Dictionary<string, object>()
            {
                { "user_id", token.UserId },
                { "access_token", token.TokenString },
                { "expiration_timestamp", new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds() },
                { "permissions", granted }
            };
            if (callback != null)
            {
                callback(FacebookResult.Success(values));
            }
        }

        public static void LogOut()
        {
            CheckInitialized();
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            CheckInitialized();
            var result = Graph(query, method);
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// There is no dialog to pick friends in, so the request dialog closes unsent: the answer
        /// is cancelled.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            CheckInitialized();
            FacebookResult result;
            if (!IsLoggedIn)
            {
                result = FacebookResult.Failure("An active access token must be used to send app requests.");
            }
            else
            {
                result = FacebookResult.Success(new Dictionary<string, object>() { { "cancelled", true } }, true);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        internal static void ResetState()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
        }

        private static void CheckInitialized()
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Facebook object is not yet loaded.  Did you call FB.Init()?");
            }
        }

        /// <summary>
        /// Only GET of a user node, its picture and me/friends is answered; every other path or
        /// method fails here, though the real Graph API serves many more.
        /// </summary>
        private static FacebookResult Graph(string query, HttpMethod method)
        {
            if (!IsLoggedIn)
            {
                return FacebookResult.Failure("An active access token must be used to query information about the current user.");
            }
            if (method != HttpMethod.GET)
            {
                return FacebookResult.Failure("Unsupported " + method + " request.");
            }

            var path = query ?? string.Empty;
            var parameters = new Dictionary<string, string>();
            var mark = path.IndexOf('?');
            if (mark >= 0)
            {
                foreach (var pair in path.Substring(mark + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var eq = pair.IndexOf('=');
                    var key = eq >= 0 ? pair.Substring(0, eq) : pair;
                    parameters[Uri.UnescapeDataString(key)] = eq >= 0 ? Uri.UnescapeDataString(pair.Substring(eq + 1)) : string.Empty;
                }
                path = path.Substring(0, mark);
            }

            string token;
            if (parameters.TryGetValue("access_token", out token) && token != AccessToken.CurrentAccessToken.TokenString)
            {
                return FacebookResult.Failure("Invalid OAuth access token.");
            }

            var parts = path.Trim('/').Split('/');
            var node = parts[0] == "me" ? AccessToken.CurrentAccessToken.UserId : parts[0];
            var name = StandInFacebook.FindName(node);
            if (name == null)
            {
                return FacebookResult.Failure("(#803) Some of the aliases you requested do not exist: " + parts[0]);
            }
            if (parts.Length == 1)
            {
                return FacebookResult.Success(Person(node, name));
            }
            if (parts.Length == 2 && parts[1] == "picture")
            {
                var width = ReadSize(parameters, "width");
                var height = ReadSize(parameters, "height");
                // The picture is a blank texture of the asked size (50 by 50 when missing or not
                // positive), not the user's image that the real Graph API returns.
                return FacebookResult.Picture(new Texture2D(width, height));
            }
            if (parts.Length == 2 && parts[1] == "friends" && node == AccessToken.CurrentAccessToken.UserId)
            {
                var friends = new List<object>();
                foreach (var friend in StandInFacebook.Friends)
                {
                    friends.Add(Person(friend.Key, friend.Value));
                }
                var summary = new Dictionary<string, object>() { { "total_count", friends.Count } };
                return FacebookResult.Success(new Dictionary<string, object>() { { "data", friends }, { "summary", summary } });
            }
            return FacebookResult.Failure("Unknown path components: /" + string.Join("/", parts, 1, parts.Length - 1));
        }

        private static Dictionary<string, object> Person(string id, string name)
        {
            return new Dictionary<string, object>()
            {
                { "id", id },
                { "name", name }
            };
        }

        private static int ReadSize(Dictionary<string, string> parameters, string key)
        {
            string text;
            int size;
            if (parameters.TryGetValue(key, out text) && int.TryParse(text, out size) && size > 0)
            {
                return size;
            }
            return DefaultPictureSize;
        }
    }
}
