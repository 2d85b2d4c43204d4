/*
 * A building icon in the edit clipboard list that the user can drag out onto the map. Pointer down
 * arms the drag. While the icon is still in the list, OnDrag keeps it on its row and passes any
 * vertical movement to the scroll content, so the list scrolls. Once the icon is dragged to x ≤
 * -200, it pastes a matching cut building or creates a new one, moves itself to the root, hides
 * its image and toggles the edit panel. Later drags then move that building through
 * TouchController. Pointer up or losing app focus ends the drag and calls Reset. SetIcon must run
 * before any pointer event, because it assigns _rt and _sr.
 */
using System.Linq;
using Assets.Farm.Scripts.Controller;
using JallaRio.Framework.Manager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class EditBuildingIcon : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    /// <summary>
    /// Home anchored position that Reset puts the icon back to.
    /// </summary>
    private static readonly Vector2 OPosi = new Vector2(0, -9f);
    private RectTransform _rt;
    private RectTransform _content;
    private ScrollRect _sr;
    /// <summary>
    /// Building config id. It selects the sprite and the building that is pasted or created.
    /// </summary>
    private int Id;
    private Image _icon;
    private Transform _parent;

    /// <summary>
    /// Set once the icon has turned into a building on the map. From then on, drags move the
    /// building instead of the icon.
    /// </summary>
    private bool _preview;
    private bool _selected;

    public void SetIcon(int id, ScrollRect sr, RectTransform content)
    {
        _rt = transform.rectTransform();
        _sr = sr;
        _content = content;
        Id = id;
        _icon = GetComponent<Image>();
        _icon.sprite = PrefabManager.AbInstantiate<Sprite>("BuildingIcon", "buildingIcon_" + Id, "Icons/BuildingIcon/buildingIcon_" + Id);
    }

    #region IPointerDownHandler 接口实现

    public void OnPointerDown(PointerEventData eventData)
    {
        _selected = true;
        _preview = false;
    }

    #endregion

    #region IDragHandler 接口实现

    public void OnDrag(PointerEventData eventData)
    {
        if (!_selected)
        {
            return;
        }

        if (_preview)
        {
            TouchController.Init.MoveBuilding(eventData.position);
        }
        else
        {
            Vector3 tmp;
            // Converts the pointer's screen position into world space on the icon's own rect, so
            // the icon follows the finger.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(_rt, eventData.position, eventData.enterEventCamera, out tmp);
            _rt.position = tmp;
            // Any vertical offset is taken off the icon and added to the content. For example, a
            // drag to y = 30 puts the icon back to y = 0 and raises the content by 30, so vertical
            // drags scroll the list and horizontal drags move the icon.
            if (_rt.anchoredPosition.y != 0)
            {
                var offsetY = _rt.anchoredPosition.y;
                _rt.anchoredPosition += new Vector2(0, -offsetY);
                _content.anchoredPosition += new Vector2(0, offsetY);
                // -200 on the x axis is the point where the drag leaves the list and a building is
                // placed.
                if (_rt.anchoredPosition.x <= -200)
                {
                    // The list parent is remembered so Reset can put the icon back in it.
                    _parent = transform.parent;

                    // A building with the same Id that is already cut to the clipboard is reused
                    // before a new one is created.
                    var bp = BuildingProperty.GoClipboardList.Where(c => c.Id == Id).FirstOrDefault();

                    if (bp != null)
                    {
                        bp.Paste();
                    }
                    else
                    {
                        TouchController.Init.CreateNewBuilding(Id, eventData.position);
                    }

                    _preview = true;
                    // The icon is reparented to the root so it leaves the scroll list. Its image
                    // is hidden because the building on the map now shows the drag.
                    transform.SetParent(transform.root, false);
                    GetComponent<Image>().enabled = false;
                    EditSceneController.PanelTrigger();
                }
            }
        }
    }
    /// <summary>
    /// Losing focus mid-drag ends the drag the same way pointer up does, but without calling
    /// MoveBuildingEnd.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus && _selected)
        {
            _selected = false;
            _sr.movementType = ScrollRect.MovementType.Clamped;
            Reset();
        }
    }
    /// <summary>
    /// Clears preview mode, puts the icon back at OPosi and, if it was lifted out, returns it to
    /// the front of its original parent. It then shows the image again.
    /// </summary>
    public void Reset()
    {
        _preview = false;
        _rt.anchoredPosition = OPosi;
        if (_parent != null)
        {
            transform.SetParent(_parent, false);
            transform.SetAsFirstSibling();
        }
        GetComponent<Image>().enabled = true;
    }

    #endregion

    #region IPointerUpHandler 接口实现

    public void OnPointerUp(PointerEventData eventData)
    {
        // MoveBuildingEnd is called on every release, even when the drag never left the list.
        _selected = false;
        _sr.movementType = ScrollRect.MovementType.Clamped;
        TouchController.Init.MoveBuildingEnd();
        Reset();
    }
    #endregion
}
