using System;
using System.Collections.Generic;
using System.Linq;
using BarnStory.ProtoData;
using JallaRio.Data;
using JallaRio.Framework;
using UnityEngine;

namespace Assets.Farm.Scripts.PrivateChat
{
    /// <summary>
    /// Holds the private chat data: every contact with its conversation (ContactList), the blocked
    /// ones (IgnoreContactList), the open contact and the player's own entry. The contacts and the
    /// ignore list are read from Global's store on first use and written back to it.
    /// </summary>
    public class ContactController
    {
        /// <summary>
        /// Whether the private chat screen is open; while it is, that screen takes the incoming
        /// private messages, otherwise the world chat hands them here.
        /// </summary>
        public enum PrivateChatState
        {
            None,
            PrivateChatIng,
            PrivateChatClose
        }

        private static ContactController _instance;

        /// <summary>
        /// Recent list order: newest contact first once SortContactList has run. Blocked contacts
        /// stay in it too and are skipped where the recent list is shown.
        /// </summary>
        public DictionaryList<string, ContactData> ContactList;

        /// <summary>
        /// The blocked contacts, the same objects as in ContactList.
        /// </summary>
        public DictionaryList<string, ContactData> IgnoreContactList;

        /// <summary>
        /// Facebook pictures by guid; a guid mapped to null has a picture still to be fetched.
        /// </summary>
        public DictionaryList<string, Sprite> FacebookAvatarBuffer;

        /// <summary>
        /// The player's own entry, filled in when the first own line is drawn.
        /// </summary>
        public ContactData ContactMe;

        public string CurrentContactId;

        public PrivateChatState CurrentPrivateChatState;

        /// <summary>
        /// How many lines the open conversation shows now.
        /// </summary>
        public int ChatNeedShowCountCurrent;

        /// <summary>
        /// Lines shown at once when a conversation opens.
        /// </summary>
        public int ChatShowCountOnce
        {
            get { return 20; }
        }

        /// <summary>
        /// Minutes between two lines above which a time stamp is put between them.
        /// </summary>
        public int ChatTimeShowInterval
        {
            get { return 5; }
        }

        public ContactData CurrentContact
        {
            get { return CurrentContactId == null ? null : ContactList.getValue(CurrentContactId); }
        }

        private ContactController()
        {
            Reset();
            foreach (ContactData contact in Global.GetContacts())
            {
                if (string.IsNullOrEmpty(contact.Guid))
                {
                    continue;
                }
                if (contact.ChatList == null)
                {
                    contact.ChatList = new List<ChatContentData>();
                }
                contact.IsIgnore = contact.IsIgnore || Global.IsIgnoredMessageFrom(contact.Guid);
                AddContact(contact);
            }
            SortContactList();
            SortIgnoreContactList();
        }

        public static ContactController GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ContactController();
            }
            return _instance;
        }

        /// <summary>
        /// Position of the contact in the list that shows it: the blocked list for a blocked
        /// contact, else the recent list without the blocked ones; -1 when it is in neither.
        /// </summary>
        public int GetGuidIndex(string guid)
        {
            if (string.IsNullOrEmpty(guid) || !ContactList.ContainsKey(guid))
            {
                return -1;
            }
            if (ContactList.getValue(guid).IsIgnore)
            {
                return IgnoreContactList.keyList.IndexOf(guid);
            }
            int index = 0;
            foreach (string key in ContactList.keyList)
            {
                if (IgnoreContactList.ContainsKey(key))
                {
                    continue;
                }
                if (key == guid)
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Newest conversation first; equal times keep their order.
        /// </summary>
        public void SortContactList()
        {
            ContactList.keyList = ContactList.keyList
                .OrderByDescending(guid => ContactList.getValue(guid).LastContactTime)
                .ToList();
        }

        /// <summary>
        /// Most recently blocked first.
        /// </summary>
        public void SortIgnoreContactList()
        {
            IgnoreContactList.keyList = IgnoreContactList.keyList
                .OrderByDescending(guid => IgnoreContactList.getValue(guid).IgnoreTime)
                .ToList();
        }

        /// <summary>
        /// Opens the contact at this position of the recent list (blocked contacts left out); no
        /// contact there leaves none open.
        /// </summary>
        public void SelectCurrentContactWithIndex(int index)
        {
            CurrentContactId = null;
            int i = 0;
            foreach (string key in ContactList.keyList)
            {
                if (IgnoreContactList.ContainsKey(key))
                {
                    continue;
                }
                if (i == index)
                {
                    CurrentContactId = key;
                    return;
                }
                i++;
            }
        }

        /// <summary>
        /// Opens the contact at this position of the blocked list; no contact there leaves none
        /// open.
        /// </summary>
        public void SelectCurrentIgnoreWithIndex(int index)
        {
            CurrentContactId = index >= 0 && index < IgnoreContactList.Length()
                ? IgnoreContactList.keyList[index]
                : null;
        }

        /// <summary>
        /// Makes this player the open contact, adding a new contact for a player not talked to
        /// before (from the world chat or the friend list); it goes to the top of the recent list.
        /// </summary>
        public void SetCurrentContactId(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return;
            }
            if (!ContactList.ContainsKey(guid))
            {
                AddContact(new ContactData
                {
                    Guid = guid,
                    LastContactTime = DateTime.UtcNow.Ticks
                });
            }
            CurrentContactId = guid;
        }

        /// <summary>
        /// Opens the private chat screen; with popGlobal the world chat is opened again when it
        /// closes.
        /// </summary>
        public void GotoPrivateChat(bool popGlobal)
        {
            Game.Current.SceneManager.Popup(JallaRio.Config.PrivateChatScene, new Dictionary<string, object>
            {
                { "popGlobal", popGlobal }
            });
        }

        /// <summary>
        /// The screen is closed: incoming private messages come here again, and the contacts and
        /// the ignore list as the player left them are saved.
        /// </summary>
        public void ExitPrivateChat()
        {
            CurrentPrivateChatState = PrivateChatState.PrivateChatClose;
            foreach (string guid in ContactList.keyList)
            {
                ContactData contact = ContactList.getValue(guid);
                if (contact.IsIgnore)
                {
                    Global.IgnoreMessageFrom(guid);
                }
                else
                {
                    Global.UnignoreMessageFrom(guid);
                }
                Global.UpdateContact(contact);
            }
        }

        /// <summary>
        /// Adds a private message from another player to that player's conversation (adding the
        /// contact when new) and saves it. While the private chat screen is open, it is told to
        /// redraw the contact, move it to the top, and show the line when that conversation is
        /// open. A blocked player's line is kept but counts as read.
        /// </summary>
        public void NewPrivateChatMessageDeal(MessagePackage messagePackage)
        {
            string guid = messagePackage.FromPlayerId;
            if (string.IsNullOrEmpty(guid))
            {
                return;
            }
            ContactData contact = ContactList.getValue(guid);
            if (contact == null)
            {
                contact = new ContactData { Guid = guid };
                AddContact(contact);
            }
            if (!string.IsNullOrEmpty(messagePackage.FromPlayerName))
            {
                contact.Name = messagePackage.FromPlayerName;
            }
            // The index is taken before the list is sorted again: the screen moves the item from
            // where it is now.
            int currentIndex = GetGuidIndex(guid);
            contact.ChatList.Add(new ChatContentData
            {
                ChatContent = messagePackage.Message,
                Sender = contact.IsIgnore ? ChatSender.BlackList : ChatSender.Contact,
                ChatTime = messagePackage.Timestamp,
                HaveShown = contact.IsIgnore
            });
            contact.LastContactTime = messagePackage.Timestamp;
            Global.UpdateContact(contact);

            if (CurrentPrivateChatState != PrivateChatState.PrivateChatIng)
            {
                return;
            }
            if (contact.IsIgnore)
            {
                // The blocked list keeps its order; only a shown item is redrawn.
                if (contact.IsShowing)
                {
                    EventController.GetInstance().SendEvent("RefreshOneContactInfo",
                        guid + "," + currentIndex + "," + currentIndex);
                }
            }
            else
            {
                EventController.GetInstance().SendEvent("RefreshOneContactInfo", guid + "," + currentIndex + "," + 0);
            }
            if (guid == CurrentContactId && contact.IsShowing)
            {
                EventController.GetInstance().SendEvent("AddNewContact", (contact.ChatList.Count - 1).ToString());
            }
        }

        /// <summary>
        /// Takes a player's current level, online state and pictures from the chat server.
        /// </summary>
        public void UpdateContactInfo(PlayerInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.Guid))
            {
                return;
            }
            ContactData contact = ContactList.getValue(info.Guid);
            if (contact == null)
            {
                return;
            }
            contact.UpdateInfo(info);
            MarkFacebookAvatar(contact);
            Global.UpdateContact(contact);
        }

        /// <summary>
        /// Forgets every contact, the ignore list, the open contact and the pictures, as on a
        /// farm reset or a change of account.
        /// </summary>
        public void Clear()
        {
            foreach (string guid in IgnoreContactList.keyList)
            {
                Global.UnignoreMessageFrom(guid);
            }
            Reset();
        }

        private void Reset()
        {
            ContactList = new DictionaryList<string, ContactData>();
            IgnoreContactList = new DictionaryList<string, ContactData>();
            FacebookAvatarBuffer = new DictionaryList<string, Sprite>();
            ContactMe = new ContactData();
            CurrentContactId = null;
            CurrentPrivateChatState = PrivateChatState.None;
            ChatNeedShowCountCurrent = 0;
        }

        private void AddContact(ContactData contact)
        {
            ContactList.Add(contact.Guid, contact);
            if (contact.IsIgnore)
            {
                IgnoreContactList.Add(contact.Guid, contact);
            }
            MarkFacebookAvatar(contact);
        }

        /// <summary>
        /// A contact signed in with Facebook gets an empty picture slot, which tells its list item
        /// to fetch the picture.
        /// </summary>
        private void MarkFacebookAvatar(ContactData contact)
        {
            if (!string.IsNullOrEmpty(contact.SocialId) && !FacebookAvatarBuffer.ContainsKey(contact.Guid))
            {
                FacebookAvatarBuffer.Add(contact.Guid, null);
            }
        }
    }
}
