// Stand-in only: the local user and friends behind the Facebook SDK stand-in (sign-in service replaced by a local stand-in).
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// Who the local sign-in service signs in: one local user whose id and name come from the
    /// FB_LOCAL_USER_ID and FB_LOCAL_USER_NAME environment variables (read at each login), and the
    /// friends a test adds. Not part of the Facebook SDK.
    /// </summary>
    public static class StandInFacebook
    {
        public const string DefaultUserId = "10000000001";
        public const string DefaultUserName = "Local Player";

        private static readonly List<KeyValuePair<string, string>> _friends = new List<KeyValuePair<string, string>>();

        public static string LocalUserId
        {
            get
            {
                var id = Environment.GetEnvironmentVariable("FB_LOCAL_USER_ID");
                return string.IsNullOrEmpty(id) ? DefaultUserId : id;
            }
        }

        public static string LocalUserName
        {
            get
            {
                var name = Environment.GetEnvironmentVariable("FB_LOCAL_USER_NAME");
                return string.IsNullOrEmpty(name) ? DefaultUserName : name;
            }
        }

        /// <summary>
        /// The local user's friends who play the game, as (id, name), in the order added.
        /// </summary>
        public static IList<KeyValuePair<string, string>> Friends
        {
            get { return _friends.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a friend of the local user; "me/friends" lists it from then on.
        /// </summary>
        public static void AddFriend(string id, string name)
        {
            _friends.RemoveAll(f => f.Key == id);
            _friends.Add(new KeyValuePair<string, string>(id, name));
        }

        /// <summary>
        /// Back to the start: not initialized, nobody signed in, no friends.
        /// </summary>
        public static void Reset()
        {
            _friends.Clear();
            FB.ResetState();
        }

        internal static string FindName(string id)
        {
            if (id == LocalUserId)
            {
                return LocalUserName;
            }
            foreach (var friend in _friends)
            {
                if (friend.Key == id)
                {
                    return friend.Value;
                }
            }
            return null;
        }
    }
}
