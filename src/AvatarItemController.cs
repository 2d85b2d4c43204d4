/*
 * A clickable avatar cell. SetAvatar maps an index to a sprite in Global.Avatars, and a click
 * reports the stored index and the shown sprite to the caller's callback.
 */
using System;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Helper;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class AvatarItemController : MonoBehaviour
{
    private Image _avatar;

    private Action<int, Sprite> _clickAction;

    private int _avatarIndex;

    private void Awake()
    {
        // If no Avatar child is found, SetAvatar later returns without doing anything, and that
        // also happens when it is called before Awake.
        _avatar = transform.FindChild<Image>("Avatar");

        Button btn = GetComponent<Button>();

        btn.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (_clickAction != null)
        {
            _clickAction(_avatarIndex, _avatar.sprite);
        }
    }

    public void SetAvatar(string index, Action<int, Sprite> clickAction = null)
    {
        int result;
        // Text that does not parse leaves result at 0, which then goes through the normal lookup.
        int.TryParse(index, out result);

        SetAvatar(result, clickAction);
    }

    public void SetAvatar(int index, Action<int, Sprite> clickAction = null)
    {
        if (_avatar == null)
        {
            return;
        }

        // A null callback keeps any earlier one instead of clearing it.
        if (clickAction != null)
        {
            _clickAction = clickAction;
        }

        if (Global.Avatars.ContainsKey(index.ToString()))
        {
            _avatar.sprite = Global.Avatars[index.ToString()];

            _avatarIndex = index;
        }
        else
        {
            // An unknown index shows the "default" sprite, or no sprite if that is absent, and
            // records index 0.
            _avatar.sprite = Global.Avatars.ContainsKey("default")
                ? Global.Avatars["default"]
                : null;

            _avatarIndex = 0;
        }
    }
}
