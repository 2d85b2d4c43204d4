/*
 * Fills one contact row from a ContactData and passes the contact's guid to a caller-supplied
 * callback when the row's Button is clicked. Awake finds the child widgets and hooks the click, so
 * SetContact must run after Awake, or its null checks skip every field. A click before any
 * callback is set does nothing.
 */
#region

using System;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Helper;
using JallaRio.Data;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class PrivateChatItemController : MonoBehaviour
{
    private string _guid;
    private Image _avatar;
    private Text _level;
    private Text _name;
    private Text _id;
    private Action<string> _clickAction;

    private void Awake()
    {
        _avatar = transform.FindChild<Image>("AvatarGroup/Avatar");
        _level = transform.FindChild<Text>("Level/Value");
        _name = transform.FindChild<Text>("Name/Value");
        _id = transform.FindChild<Text>("Id");

        var btn = GetComponent<Button>();
        btn.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (_clickAction != null)
            _clickAction(_guid);
    }

    public void SetContact(ContactData contact, Action<string> clickAction = null)
    {
        // A null callback keeps the earlier one, so refilling the row without a callback still
        // reports clicks to the previous handler.
        if (clickAction != null)
            _clickAction = clickAction;

        // OnClick passes this stored guid to the callback.
        _guid = contact.Guid;

        if (_avatar != null)
            _avatar.sprite = Global.GetAvatar(contact.Avatar);

        if (_level != null)
        {
            // Level 0 hides the whole Level group, the parent of the Value text, instead of
            // showing "0".
            if (contact.Level == 0)
            {
                _level.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                _level.text = contact.Level.ToString();
                _level.transform.parent.gameObject.SetActive(true);
            }
        }

        if (_name != null)
            _name.text = contact.Name;

        if (_id != null)
            _id.text = string.Format("ID: {0}", contact.ShortId);
    }
}
