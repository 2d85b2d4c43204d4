/*
 * Wraps the Facebook SDK for login, logout, friend sync, invites and avatar downloads. One
 * instance is published through the static Instance and survives scene loads. A login goes
 * FacebookLogin or CheckFacebookToken, then LoginCallback, then LoadFacebookData. From there it
 * either fetches the profile for BasicInformationCallBack, which binds the social id through
 * Gateway, or goes straight to the friend list when an id is already stored. Friend data flows
 * FriendCallBack, DeserializeFriends, Gateway.AddFriendsBySocialId and finally
 * FriendsUiController. The PlayerPrefs key "socialId" records the linked account, and
 * _fbLoginCallback holds the caller's success callback until the flow ends.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.PrivateChat;
using Facebook.Unity;
using JallaRio.Components;
using JallaRio.Framework;
using JallaRio.ServiceClient;
using JallaRio.ServiceClient.Models;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;
using Debug = UUNI.Utilities.Debugger;

namespace JallaRio.Controllers
{
    public class FacebookController : MonoBehaviour
    {
        public bool IsLoggedIn
        {
            get
            {
                return FB.IsLoggedIn;
            }
        }

        /// <summary>
        /// Set in Awake, so the last instance to wake is the one reached through Instance.
        /// </summary>
        public static FacebookController Instance;
        /// <summary>
        /// Set after a successful avatar download and reset when a different account is taken over.
        /// When true, the parameterless GetFacebookAvatar does nothing.
        /// </summary>
        private bool _hasGetpictures;
        /// <summary>
        /// Kept from the last FacebookLogin call and invoked with true or false at the end of
        /// whichever login path runs.
        /// </summary>
        private Action<bool> _fbLoginCallback;

        private void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start()
        {
            // Keeps the controller alive across scene loads, so Instance stays valid after a
            // restart loads a new scene.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Does nothing when no user is logged in. Otherwise it sends an app request with a fixed
        /// message and title and no preset recipients.
        /// </summary>
        public void Invite()
        {
            if (FB.IsLoggedIn)
            {
                FB.AppRequest("You should really try this game.", null, null, null, null, string.Empty, "Check this super game!", InviteCallBack);
            }
        }

        /// <summary>
        /// Only logs the outcome, whether cancelled, completed with the raw result, or failed.
        /// </summary>
        private void InviteCallBack(IAppRequestResult result)
        {
            if (result.Error == null)
            {
                if (result.Cancelled)
                    Debug.Debug("Invite Request cancelled");
                else
                {
                    Debug.Debug(result.RawResult);
                }
            }
            else
            {
                Debug.Debug("Invite friends failed by" + result.Error);
                return;
            }
        }

        /// <summary>
        ///  Get the avatar with contact 
        /// </summary>
        /// <param name="contactGuid">Only the player's own guid triggers a request.</param>
        public void GetFacebookAvatar(string contactGuid)
        {
            // Only a guid equal to the player's own ContactMe.Guid starts a request. Any other
            // guid, null or empty does nothing.
            if (!string.IsNullOrEmpty(contactGuid) && (contactGuid == ContactController.GetInstance().ContactMe.Guid))
            {
                FB.API("me/picture?width=100&height=100", HttpMethod.GET, PrivateChatGetMyFacebookAvatarCallBack);
            }
        }

        public void GetFacebookAvatar()
        {
            // Skipped when logged out or when an avatar has already been downloaded.
            if (FB.IsLoggedIn && !_hasGetpictures)
            {
                FB.API("me/picture?width=100&height=100", HttpMethod.GET, PictureCallback);
            }
        }

        //Used for private chat to get myself facebook avatar
        private void PrivateChatGetMyFacebookAvatarCallBack(IGraphResult result)
        {
            // On success the sprite goes into FacebookAvatarBuffer under the player's own guid,
            // and the event carries that guid. On failure the private chat flag
            // MyFacebookAvatarIsGet is set back to false.
            if (string.IsNullOrEmpty(result.Error))
            {
                Texture2D getPictures = result.Texture;
                Sprite sprite = Sprite.Create(getPictures, new Rect(0, 0, getPictures.width, getPictures.height),
                    new Vector2(0.5f, 0.5f));
                ContactController.GetInstance()
                    .FacebookAvatarBuffer.Add(ContactController.GetInstance().ContactMe.Guid, sprite);
                _hasGetpictures = true;
                Debug.Debug("Get picture success!");

                EventController.GetInstance().SendEvent("GetFacebookAvatarSuccess", ContactController.GetInstance().ContactMe.Guid);
            }
            else
            {
                Debug.Debug("Getpicture falied by" + result.Error);
                PrivateChatOwnAndYourItemController.MyFacebookAvatarIsGet = false;
                return;
            }
        }

        public void Share()
        {
        }

        /// <summary>
        /// When logged out with no stored socialId, nothing happens. When logged in, only the
        /// friend list is refreshed.
        /// </summary>
        public void CheckFacebookToken()
        {
            if (FB.IsLoggedIn == false)
            {
                if(string.IsNullOrEmpty(PlayerPrefs.GetString("socialId"))) return;
                // Both outcomes of the expiry comparison start the same login with the same
                // permissions and callback.
                if (DateTime.UtcNow.ToUnixTimestamp() >= GameDataManager.MyGameData.FacebookTokenExpirationDateTime)
                {
                    FB.LogInWithReadPermissions(new List<string>()
                    {
                        "public_profile",
                        "email",
                        "user_friends"
                    }, LoginCallback);
                }
                else
                {
                    FB.LogInWithReadPermissions(new List<string>()
                    {
                        "public_profile",
                        "email",
                        "user_friends"
                    }, LoginCallback);
                }
               
            }
            else
            {
                FB.API("me/friends", HttpMethod.GET, FriendCallBack);
            }
        }

       

        /// <summary>
        /// Loggout the game and restart
        /// </summary>
        public void FacebookLogout()
        {
            // The SDK logout waits until the server save reports success. The local reset below
            // does not wait for that save.
            if (FB.IsLoggedIn)
            {
                GameDataManager.SaveData(true, (secc) =>
                {
                    if (secc)
                    {
                        FB.LogOut();
                    }
                }, true, true);
            }
            // With no linked account stored there is nothing to reset, so the game is not
            // restarted.
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")))
            {
                return;
            }
            PlayerPrefs.SetString("socialId", string.Empty);
            PlayerPrefs.Save();
            // Replaces the player's data with a freshly initialized GameData, marks the token as
            // "0", saves and restarts the game.
            GameData gameData = new GameData();
            gameData.Initialize();
            GameDataManager.SetGameData(gameData);
            GameDataManager.MyGameData.FacebookToken = "0";
            GameDataManager.SaveData(false, null, true, true);
            Framework.Game.Current.Restart();
           
        }

        /// <summary>
        /// FB Login And save data to server
        /// </summary>
        public void FacebookLogin(Action<bool> fbLoginCallback = null,bool uploadData = true)
        {
            // The callback is stored before any branch, so LoginCallback, LoadFacebookData and
            // BasicInformationCallBack can report back later.
            _fbLoginCallback = fbLoginCallback;
            if (uploadData)
            {
                GameDataManager.SaveData(true,null,true,true);
            }
            // No stored socialId means the account has not been bound yet, so a full login is
            // requested. If an id is stored and the SDK is already logged in, the login step is
            // skipped.
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")))
            {
                Debug.Debug("FacebookController socialId = null FB.LogInWithReadPermissions");
                FB.LogInWithReadPermissions(new List<string>()
                    {
                        "public_profile",
                        "email",
                        "user_friends"
                    }, LoginCallback);
            }
            else
            {
                Debug.Debug("FacebookController socialId! =null FB.IsLoggedIn = {0}", FB.IsLoggedIn);
                if (FB.IsLoggedIn)
                {
                    LoadFacebookData();
                }
                else
                {
                    FB.LogInWithReadPermissions(new List<string>()
                    {
                        "public_profile",
                        "email",
                        "user_friends"
                    }, LoginCallback);
                }
            }
        }

        /// <summary>
        /// Each entry must be a dictionary with an "id" key, otherwise the cast or lookup throws.
        /// An empty list returns before calling Gateway, leaving FriendsUiController unchanged.
        /// </summary>
        private void DeserializeFriends(List<object> friends)
        {
            Debug.Debug("friends" + friends.Count);
            if (friends.Count==0)
            {
                Debug.Debug("no friends play this game");
                return;
            }
            string[] socialIds = new string[friends.Count];     
            for (int i =0;i<friends.Count;i++)
            {
                var friend= (Dictionary<string, object>)friends[i];
                socialIds[i] = friend["id"].ToString();
                Debug.Debug(socialIds[i] + " = " + i);
            }
            // ErrorCode 1 is the success code in every Gateway callback here. On success the
            // returned state replaces FacebookFriendDatas and FriendsDataChanged tells the friends
            // UI to refresh.
            Gateway.AddFriendsBySocialId(SocialPlatform.Facebook, socialIds, (or) =>
            {
                if (or.ErrorCode == 1)
                {
                    Debug.Debug("Bind social friends sync success !");
                    Debug.Debug("FacebookFriendDatas" + or.State.Count);
                    FriendsUiController.FacebookFriendDatas = or.State;
                    FriendsUiController.FriendsDataChanged = true;

                }
                else
                {
                    Debug.Debug("Bind social friends sync failed by {0}", or.ErrorCode.Translate());
                }
            });
        }


        /// <summary>
        /// Errors, a missing result dictionary or a missing "data" key all end silently, with no
        /// callback and no change to friend data.
        /// </summary>
        private void FriendCallBack(IGraphResult result)
        {
            Debug.Debug(result.RawResult);
            if (!string.IsNullOrEmpty(result.Error))
                return;
            if (result.ResultDictionary == null)
                return;
            IDictionary<string, object> friends = result.ResultDictionary;
            if (friends.ContainsKey("data"))
            {
                List<object> friendList = (List<object>)friends["data"];

                DeserializeFriends(friendList);
            }
            
        }

        /// <summary>
        /// LoadFacebookData checks FB.IsLoggedIn again and reports false itself if the SDK is still
        /// not logged in.
        /// </summary>
        private void LoginCallback(ILoginResult result)
        {
            if (result.Error == null)
            {
                Debug.Debug("facebook has logged in");
                LoadFacebookData();
            }
            else
            {
                if (_fbLoginCallback != null)
                    _fbLoginCallback(false);
                Debug.Debug("loginError" + result.Error);
            }
        }

        private void LoadFacebookData()
        {

            Debug.Debug("LoadFacebookData()");
            if (FB.IsLoggedIn)
            {
                // The profile request is needed only when no account is bound yet. Its callback
                // handles binding and reports through _fbLoginCallback.
                if (string.IsNullOrEmpty(PlayerPrefs.GetString("socialId")))
                {
                   
                    var httpParm = "me?access_token=" + AccessToken.CurrentAccessToken.TokenString;
                    Debug.Debug("FB.API(){0}", "me");
                    FB.API(httpParm, HttpMethod.GET, BasicInformationCallBack);
                }
                else
                {
                    FB.API("me/friends", HttpMethod.GET, FriendCallBack);
                    Debug.Debug("FB.API(){0}", "me/friends");
                    // Reports true right after starting the friend request, without waiting for
                    // its result.
                    if (_fbLoginCallback != null)
                        _fbLoginCallback(true);
                }
            }
            else
            {
                if (_fbLoginCallback != null)
                    _fbLoginCallback(false);
            }
        }

        /// <summary>
        /// Binds the Facebook id to the game account and handles three outcomes: a new binding, the
        /// same account already bound, or a different account already bound.
        /// </summary>
        private void BasicInformationCallBack(IGraphResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                Debug.Debug(result.RawResult);
                IDictionary<string, object> profile = result.ResultDictionary;
                string socialId = profile["id"].ToString();
                string storedSocialId = PlayerPrefs.GetString("socialId");
                // The previous id is captured before it is overwritten, so a failed bind can
                // restore it and code 20002 can tell whether the same account was bound.
                var sameId = socialId.Equals(storedSocialId);
                // Written before Bind answers. It is put back if the bind fails for any reason other
                // than an existing binding.
                PlayerPrefs.SetString("socialId", socialId);
                Debug.Debug("socialId = " + socialId);
                Debug.Debug("storedSocialId = " + storedSocialId);
                PlayerPrefs.Save();
                Gateway.Bind(socialId, JallaRio.ServiceClient.Models.SocialPlatform.Facebook, (or) =>
                {
                    if (or.ErrorCode == 1)
                    {
                        Debug.Debug("Bind data sync success !");
                        GameDataManager.MyGameData.FacebookToken = AccessToken.CurrentAccessToken.TokenString;
                        // Stored as seconds from the fixed reference DateTime written in this
                        // expression. An expiry exactly one day past that reference gives 86400.
                        GameDataManager.MyGameData.FacebookTokenExpirationDateTime = (AccessToken.CurrentAccessToken.ExpirationTime - new DateTime(1990, 1, 1)).TotalSeconds;
                        UnityEngine.Debug.Log((AccessToken.CurrentAccessToken.ExpirationTime - new DateTime(1990, 1, 1)).TotalSeconds);
                        PlayerPrefs.SetInt("IsFacebookLogin", 1);
                        PlayerPrefs.SetString("GuestDataId", string.Empty);
                        PlayerPrefs.Save();

                        GameDataManager.MyPlayerData.SocialPlatform = SocialPlatform.Facebook;
                        GameDataManager.MyPlayerData.SocialId = socialId;
                        // The player's social platform and id are set before the MD5 is
                        // re-initialized and the data saved, so the saved data carries the new
                        // binding.
                        GameDataManager.GameData.InitializeMd5();
                        GameDataManager.SaveData(true, null, true,true);

                        FB.API("me/friends", HttpMethod.GET, FriendCallBack);
                        FB.API("me/picture?width=100&height=100", HttpMethod.GET, PictureCallback);
                        // The reward message uses the profile "name" field as its argument.
                        MessageBox.Show(Language.LanguageService.GetFromFile("UI", "ConnectRewards", "Successfully connect to FB Account: { 0}. There is 20 diamonds that you deserve!", profile["name"].ToString()),
                        new MessageBox.MessageBoxOption()
                        {
                            Title = Language.LanguageService.GetFromFile("UI","Yes","Yes"),
                            Action = ()=>{
                                // The 20 diamonds and the true callback are delivered only when
                                // the player presses the dialog button.
                                float startTime = CollectionUIAnimationController.PlayAddDiamondAnimation2D(Game.Current.MainCamera.transform.position,20);
                                GameDataManager.Income(CurrencyType.Diamond, 20, IncomeReason.BindFacebook,null,startTime);
                                if (_fbLoginCallback != null)
                                    _fbLoginCallback(true);
                            }
                        });
                    }
                    else
                    {
                        Debug.Debug("Bind data sync failed by {0}", or.ErrorCode.Translate());
                        // Any failure other than 20002 puts back the previously stored socialId
                        // and reports false.
                        if (or.ErrorCode != 20002)
                        {
                            PlayerPrefs.SetString("socialId", storedSocialId);
                            PlayerPrefs.Save();
                            if (_fbLoginCallback != null)
                                _fbLoginCallback(false);
                        }
                        if (or.ErrorCode == 20002)          //Has bind.
                        {
                            // The same account is already bound: only the token, its expiry and
                            // the friend list are refreshed before reporting true.
                            if (sameId)
                            {
                                FB.API("me/friends", HttpMethod.GET, FriendCallBack);
                                GameDataManager.MyGameData.FacebookToken = AccessToken.CurrentAccessToken.TokenString;
                                GameDataManager.MyGameData.FacebookTokenExpirationDateTime =
                                    (AccessToken.CurrentAccessToken.ExpirationTime - new DateTime(1990, 1, 1)).TotalSeconds;
                                GameDataManager.SaveData(true, null, true, true);
                                if (_fbLoginCallback != null)
                                    _fbLoginCallback(true);
                            }
                            else
                            {
                                // A different account is already bound: the token is stored, the
                                // avatar flag is reset and the game restarts through
                                // FacebookLoginRestart. _fbLoginCallback is not called on this
                                // path, and "socialId" keeps the new id.
                                GameDataManager.MyGameData.FacebookToken = AccessToken.CurrentAccessToken.TokenString;
                                GameDataManager.MyGameData.FacebookTokenExpirationDateTime = (AccessToken.CurrentAccessToken.ExpirationTime - new DateTime(1990, 1, 1)).TotalSeconds;
                                UnityEngine.Debug.Log((AccessToken.CurrentAccessToken.ExpirationTime - new DateTime(1990, 1, 1)).TotalSeconds);
                                PlayerPrefs.SetInt("IsFacebookLogin", 1);
                                PlayerPrefs.Save();
                                _hasGetpictures = false;
                                
                                Framework.Game.Current.FacebookLoginRestart();
                            }
                          
                        }
                    }
                });

            }
            else
            {
                Debug.Debug("GetBascInformation falied by" + result.Error);
                if (_fbLoginCallback != null)
                    _fbLoginCallback(false);
                return;
            }

        }

        /// <summary>
        /// On success the settings screen avatar is replaced and further parameterless avatar
        /// requests are blocked. A failure is only logged.
        /// </summary>
        private void PictureCallback(IGraphResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                Texture2D getPictures = result.Texture;
                Sprite sprite = Sprite.Create(getPictures, new Rect(0, 0, getPictures.width, getPictures.height),
                    new Vector2(0.5f, 0.5f));
                SettingsSceneController.SetAvatar(sprite);
                _hasGetpictures = true;
                Debug.Debug("Get picture success!");
            }
            else
            {
                Debug.Debug("Getpicture falied by" + result.Error);
            }

        }

        /// <summary>
        /// Logs the raw result, the "id" field held in ExpirationTime and the token expiry in
        /// seconds. It changes no state.
        /// </summary>
        private void NameCallback(IGraphResult result)
        {
            UnityEngine.Debug.Log(result.RawResult);
            IDictionary<string, object> FriendData = result.ResultDictionary;
            string ExpirationTime = FriendData["id"].ToString();
            UnityEngine.Debug.Log(ExpirationTime);
            UnityEngine.Debug.Log((AccessToken.CurrentAccessToken.ExpirationTime - new DateTime(1970, 1, 1)).TotalSeconds);
        }

        /// <summary>
        /// An empty id does nothing. Otherwise the picture for that id is written straight into the
        /// given Image once it arrives.
        /// </summary>
        public void GetFacebookAvatar(string id, Image image, string contactGuid = "")
        {
            if (!string.IsNullOrEmpty(id))
            {
                FB.API(id + "/picture?width=100&height=100", HttpMethod.GET, (result) =>
                {
                    if (result.Error == null)
                    {
                        Texture2D getPictures = result.Texture;
                        Debug.Debug(getPictures.width.ToString());
                        image.sprite = Sprite.Create(getPictures, new Rect(0, 0, getPictures.width, getPictures.height),
                            new Vector2(0.5f, 0.5f));
                        // The event is raised only for a contactGuid present in ContactList, so
                        // avatars for unknown or blank guids update the image silently.
                        if (!string.IsNullOrEmpty(contactGuid) &&
                            ContactController.GetInstance().ContactList.ContainsKey(contactGuid))
                        {
                            EventController.GetInstance().SendEvent("GetFacebookAvatarSuccess", contactGuid);
                        }
                    }
                    else
                    {
                        Debug.Debug("Getpicture falied by" + result.Error);
                        return;
                    }
                });
            }
        }
    }
}
