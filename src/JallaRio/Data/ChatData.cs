/*
 * Holds chat messages and a contact's profile, message history and view state for the private chat
 * screens. ContactData counts read and unread messages by each message's HaveShown flag. It
 * appends new messages through the contact list held by ContactController, and refreshes part of
 * the profile from player info.
 */
using System;
using System.Collections.Generic;
using Assets.Farm.Scripts.PrivateChat;
using BarnStory.ProtoData;
using JallaRio.ServiceClient.Models;

namespace JallaRio.Data
{
    public class ChatData
    {
        public string AuthorId { get; set; }
        public long Timestamp { get; set; }
        public string Message { get; set; }
        public string VoiceName { get; set; }
    }

    public class ContactData
    {
        //user id
        public string Guid { get; set; }
        public string ShortId { get; set; }
        public string SocialId { get; set; }
        public SocialPlatform SocialPlatform { get; set; }

        public string Name { get; set; }

        public int Level { get; set; }
        public bool IsOnLine;
        public int Avatar { get; set; }
        public string CustomAvatar { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string Country { get; set; }

        public List<ChatContentData> ChatList;
        public long LastContactTime{ get; set; }

        public bool IsFriend;
        public bool IsIgnore;
        public long IgnoreTime;

        public bool IsShowing;
        public float ChatScrollValue;
        public long FirstChatTimeInTheShow;
        public long LastChatTimeInTheShow;
        public int ChatCountInTheShow;

        public ContactData()
        {
            ChatList = new List<ChatContentData>();
        }

        public int GetAllChatCount()
        {
            return ChatList.Count;
        }

        public int GetHaveReadChatCount()
        {
            // Read and unread counts split the list by HaveShown, so together they equal
            // GetAllChatCount.
            return ChatList.FindAll((ChatContentData p) =>
            {
                return p.HaveShown;
            }).Count;
        }

        public int GetNotReadChatCount()
        {
            return ChatList.FindAll((ChatContentData p) =>
            {
                return !p.HaveShown;
            }).Count;
        }

        public void AddNewChatContent(string guid, string message, long timeStamp,
            ChatSender sender = ChatSender.Me)
        {
            // New messages start unshown, so each one raises the unread count until it is marked.
            var chatContentData = new ChatContentData()
            {
                ChatContent = message,
                Sender = sender,
                ChatTime = timeStamp,
                HaveShown = false,
            };

            // The message goes to the contact stored under guid in ContactController's list, which
            // need not be this instance, and that contact's LastContactTime moves to the message
            // timestamp.
            ContactController.GetInstance().ContactList.getValue(guid).ChatList.Add(chatContentData);
            ContactController.GetInstance().ContactList.getValue(guid).LastContactTime = timeStamp;
        }

        /// <summary>
        /// Clears only the scroll position and the shown-range counters; the message list and
        /// profile stay as they were.
        /// </summary>
        public void ResetParam()
        {
            ChatScrollValue = 0;
            FirstChatTimeInTheShow = 0;
            LastChatTimeInTheShow = 0;
            ChatCountInTheShow = 0;
        }

        public void UpdateInfo(PlayerInfo info)
        {
            // Only level, online state, avatars and social id are refreshed; name, country,
            // version and platform keep their old values.
            Level = info.Level;
            IsOnLine = info.IsOnline;
            Avatar = info.Avatar;
            CustomAvatar = info.CustomAvatar;
            SocialId = info.SocialId;
        }
    }
}
