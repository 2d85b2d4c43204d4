/*
 * Represents one removable obstacle (tree, stone or grass) on the farm grid. On Start it registers
 * with TouchController's tiles and works out its kind from substrings of its object name. It then
 * finds the child model and particle objects for that kind. Selecting it plays a
 * squash-and-stretch bounce, shows its selection particles and opens the barrier menu. DoRemove
 * unregisters it, deletes its Gid from the saved dynamic barrier list and plays a kind-specific
 * removal animation that ends by destroying the whole GameObject.
 */
using System;
using UnityEngine;
using DG.Tweening;
using JallaRio.Interface;
using Assets.Farm.Scripts.Controller;
using Assets.Farm.Scripts.Data;
using UUNI.Utilities;



[RequireComponent(typeof(BoxCollider))]
public class BarrierController : MonoBehaviour, ISelectable
{
    /// <summary>
    /// Index and FellGoodsID are handed to SectorMenuController.ShowBarrierMenu when the barrier is
    /// selected.
    /// </summary>
    public int Index;
    /// <summary>
    /// Key of this barrier in GameData.DynamicBarrierList, removed by DoRemove.
    /// </summary>
    public string Gid;
    public int TileSize;
    public int FellGoodsID;

    [HideInInspector] public Vector2 TilePosition;

    private bool _jumping;
    private Transform _barrier;
    private GameObject _removePartical, _selectedPartical;
    /// <summary>
    /// Set by DoRemove and not cleared; the object is destroyed when the removal animation ends.
    /// </summary>
    [HideInInspector] public bool Removing { get; private set; }
    private Barrier _barrierType;

    private void Start()
    {
        TouchController.Init.AddBarrierToTiles(this);

        // The name checks run in this order, so a name containing both shu and shi is treated as a
        // tree.
        if (name.Contains("shu"))
        {
            _barrierType = Barrier.Tree;
        }
        else if (name.Contains("shi"))
        {
            _barrierType = Barrier.Stone;
        }
        else if (name.Contains("cao"))
        {
            _barrierType = Barrier.Grass;
        }

        switch (_barrierType)
        {
            case Barrier.Tree:
                _barrier = transform.FindChild("shu");
                _removePartical = transform.FindChild("Smoke").gameObject;
                _selectedPartical = transform.FindChild("shuye").gameObject;
                break;
            case Barrier.Stone:
                // Stone has no selection particle, so _selectedPartical stays null and is checked
                // before each use.
                _barrier = transform.FindChild("Rock");
                _removePartical = transform.FindChild("zha").gameObject;
                break;
            case Barrier.Grass:
                // Grass uses the same shuye child as both its removal and its selection particle.
                _barrier = transform.FindChild("kaikencao");
                _removePartical = transform.FindChild("shuye").gameObject;
                _selectedPartical = transform.FindChild("shuye").gameObject;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void OnDestroy()
    {
    }

    public void DoRemove()
    {
        // Without TouchController the call does nothing: the barrier stays registered, saved and
        // alive.
        if (TouchController.Init == null)
            return;

        TouchController.Init.RemoveBarrierFromTiles(this);

        // Removing the Gid drops this barrier from saved game data.
        if (GameDataManager.GameData.DynamicBarrierList.Count > 0 &&
            GameDataManager.GameData.DynamicBarrierList.ContainsKey(Gid))
        {
            GameDataManager.GameData.DynamicBarrierList.Remove(Gid);
        }
        // Set before the animation starts; the object still exists until the animation finishes.
        Removing = true;
        MoveTreeEffects();
    }

    public Transform TForm { get; set; }

    public bool Selected { get; set; }

    public void Select()
    {
        Selected = true;
        if (_selectedPartical != null)
        {
            _selectedPartical.SetActive(true);
        }
        SelectedJumpEffects();
        Debugger.Debug(gameObject.name);
        SectorMenuController.ShowBarrierMenu(Index, FellGoodsID);
        // After the menu opens, TouchController is switched to the PopupBuildingMenu state.
        TouchController.Init.ChangeState(UIState.PopupBuildingMenu);
    }

    public void UnSelect()
    {
        Selected = false;
    }

    private void SelectedJumpEffects()
    {
        // Each kind squashes, stretches and settles its root scale. The fourth tween to the same
        // scale adds a 0.3 s hold, so the selection particle is hidden 0.9 s after selection (0.2
        // + 0.1 + 0.3 + 0.3).
        switch (_barrierType)
        {
            case Barrier.Tree:
                var sew = DOTween.Sequence();
                // Trees squash only vertically; stones and grass also widen to 1.2 on x and z.
                sew.Append(transform.DOScale(new Vector3(1.0f, 0.8f, 1.0f), 0.2f));
                sew.Append(transform.DOScale(new Vector3(1.0f, 1.2f, 1.0f), 0.1f));
                sew.Append(transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f));
                sew.Append(transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f));
                sew.AppendCallback(() =>
                {
                    if (_selectedPartical != null)
                    {
                        _selectedPartical.SetActive(false);
                    }
                });
                break;
            case Barrier.Stone:
                var rew = DOTween.Sequence();
                rew.Append(transform.DOScale(new Vector3(1.2f, 0.8f, 1.2f), 0.2f));
                rew.Append(transform.DOScale(new Vector3(1.0f, 1.2f, 1.0f), 0.1f));
                rew.Append(transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f));
                rew.Append(transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f));
                rew.AppendCallback(() =>
                {
                    if (_selectedPartical != null)
                    {
                        _selectedPartical.SetActive(false);
                    }
                });
                break;
            case Barrier.Grass:
                var few = DOTween.Sequence();
                few.Append(transform.DOScale(new Vector3(1.2f, 0.8f, 1.2f), 0.2f));
                few.Append(transform.DOScale(new Vector3(1.0f, 1.2f, 1.0f), 0.1f));
                few.Append(transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f));
                few.Append(transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.3f));
                few.AppendCallback(() =>
                {
                    if (_selectedPartical != null)
                    {
                        _selectedPartical.SetActive(false);
                    }
                });
                break;
        }
    }

    private void MoveTreeEffects()
    {
        // Without the model child nothing is animated, and the GameObject is not destroyed here.
        if (_barrier == null) return;
        switch (_barrierType)
        {
            case Barrier.Tree:
                Sequence sew = DOTween.Sequence();
                // The tree rocks about its local x axis and then falls to 89 degrees, over 1.5 s
                // in total (0.4 + 0.2 + 0.4 + 0.2 + 0.3).
                sew.Append(_barrier.DOLocalRotate(new Vector3(6.5f, 0, 0), 0.4f));
                sew.Append(_barrier.DOLocalRotate(new Vector3(0, 0, 0), 0.2f));
                sew.Append(_barrier.DOLocalRotate(new Vector3(-5.5f, 0, 0), 0.4f));
                sew.Append(_barrier.DOLocalRotate(new Vector3(1.0f, 0, 0), 0.2f));
                sew.Append(_barrier.DOLocalRotate(new Vector3(89.0f, 0, 0), 0.3f));
                sew.AppendCallback(() =>
                {
                    _removePartical.SetActive(true);
                    // Destruction waits for this one-second scale tween to complete.
                    _barrier.DOScale(Vector3.one, 1).OnComplete(() =>
                    {
                        Destroy(gameObject);
                    });
                });
                break;
            case Barrier.Stone:
                Sequence rew = DOTween.Sequence();
                // The rock shrinks and bulges over 0.6 s, then is hidden and replaced by the
                // debris particle.
                rew.Append(_barrier.DOScale(new Vector3(0.86f, 0.86f, 0.86f), 0.4f));
                rew.Append(_barrier.DOScale(new Vector3(1.1f, 1.1f, 1.10f), 0.2f));
                rew.AppendCallback(() =>
                {
                    _barrier.gameObject.SetActive(false);
                    _removePartical.SetActive(true);
                    // The root scale tween supplies the one-second wait before destruction, since
                    // _barrier is already inactive.
                    transform.DOScale(Vector3.one, 1).OnComplete(() =>
                    {
                        Destroy(gameObject);

                    });

                });
                break;
            case Barrier.Grass:
                Sequence few = DOTween.Sequence();
                // Grass wobbles over 0.8 s before it is hidden and the leaf particle is shown.
                few.Append(_barrier.DOScale(new Vector3(0.9f, 0.8f, 0.9f), 0.2f));
                few.Append(_barrier.DOScale(new Vector3(1.0f, 0.9f, 1.0f), 0.2f));
                few.Append(_barrier.DOScale(new Vector3(0.9f, 0.8f, 0.9f), 0.2f));
                few.Append(_barrier.DOScale(new Vector3(0.86f, 0.86f, 0.86f), 0.2f));
                few.AppendCallback(() =>
                {
                    _barrier.gameObject.SetActive(false);
                    _removePartical.SetActive(true);
                    transform.DOScale(Vector3.one, 1).OnComplete(
                        () =>
                        {
                            Destroy(gameObject);
                        });
                });
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
