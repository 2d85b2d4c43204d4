/*
 * Makes a page draggable through a small state machine kept in Status. A drag from rest past a
 * threshold makes the page follow the pointer. Update then slides the page off to the side once it
 * passes 170 units horizontally, or tweens it back near the centre on release. A parked page can
 * be dragged or tapped back, or returned to its parked spot. SetItems fills the page with post
 * entries that open a stall.
 */
using System.Collections.Generic;
using Assets.Farm.Scripts;
using Assets.Farm.Scripts.Helper;
using DG.Tweening;
using JallaRio.Controllers;
using JallaRio.Framework;
using JallaRio.Manager;
using JallaRio.ServiceClient.StallService;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debugger = UUNI.Utilities.Debugger;

public class PaperController : MonoBehaviour, IDragHandler, IPointerClickHandler, IEndDragHandler
{
    /// <summary>
    /// Idle rests near the centre, Drag follows the pointer, Slide and Back are tween phases,
    /// Idle_Off is parked to the side and Drag_Off is dragged from there.
    /// </summary>
    public enum PaperStatus
    {
        Drag,
        Idle,
        Drag_Off,
        Idle_Off,
        Slide,
        Back,
    }

    public int PageNo;

    public PaperItemController PaperItemPrefab;

    public Transform ItemParentContent;

    public Text Text_Page;

    public PaperStatus Status;

    /// <summary>
    /// Resting local position at Start, later replaced by the parked spot when the page slides off.
    /// </summary>
    public Vector3 origin;

    /// <summary>
    /// Last pointer position; Vector2.zero means no sample yet, which OnEndDrag restores.
    /// </summary>
    private Vector2 position;

    private Vector2 _cumulativeOffset;

    private void Start()
    {
        Status = PaperStatus.Idle;
        origin = transform.localPosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _cumulativeOffset = Vector2.zero;
        position = Vector2.zero;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (Status == PaperStatus.Drag || Status == PaperStatus.Drag_Off)
        {
            transform.position += (eventData.position - position).AddZAxis();
            position = eventData.position;
        }
        else if (Status == PaperStatus.Idle)
        {
            if (position != Vector2.zero)
            {
                _cumulativeOffset += eventData.position - position;
            }
            
            position = eventData.position;

            // The threshold is 2.5% of screen width: on a 1080-pixel wide screen, 27 pixels of
            // travel start the drag.
            if (_cumulativeOffset.magnitude > Screen.width * 0.025f)
            {
                Status = PaperStatus.Drag;
                AudioManager.PlayOnShoot("book");
                _cumulativeOffset = Vector2.zero;
            }

        }
        else if (Status == PaperStatus.Idle_Off)
        {

            // A parked page starts following the pointer on the first drag event, without a
            // threshold.
            _cumulativeOffset = Vector2.zero;
            AudioManager.PlayOnShoot("book");
            position = eventData.position;
            Status = PaperStatus.Drag_Off;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (Status == PaperStatus.Idle_Off)
        {
            _cumulativeOffset = Vector2.zero;
            Status = PaperStatus.Back;
            // Tapping a parked page returns it near the centre with a small random offset and tilt
            // at full scale, then it becomes Idle.
            transform.DOLocalMove(new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-15, 15), 0), 0.3f).SetEase(Ease.OutQuad).OnComplete(() => { Status = PaperStatus.Idle; });
            transform.SetAsLastSibling();
            transform.DORotate(new Vector3(0, 0, UnityEngine.Random.Range(-4, 4)), 0.3f);
            transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutQuad);
        }
    }

    public void SetADs()
    {
    }

    public void SetItems(int page, List<PostItem> posts)
    {
        PageNo = page;
        Text_Page.text = (page + 1).ToString();
        if (posts == null)
            return;
        foreach (PostItem post in posts)
        {
            PaperItemController pic = Instantiate(PaperItemPrefab);
            pic.transform.SetParent(ItemParentContent, false);
            pic.SetItem(post);
            // Clicking an entry closes the paper scene, marks the entry read and opens the
            // poster's stall, flagged as coming from a post.
            pic.GetComponent<Button>().onClick.AddListener(() =>
            {
                AudioManager.ButtonClick();
                StallSceneController.StallId = pic.PostItem.PlayerId;
                Game.Current.SceneManager.Close("PaperScene");
                pic.Read.SetActive(true);
                Game.Current.SceneManager.Popup("StallScene", new Dictionary<string, object>() { { "FromPost", true } });
            });
        }
    }

    private void Update()
    {
        if (Status == PaperStatus.Drag)
        {
            // Releasing before the 170-unit limit sends the page back to within a few units of the
            // centre.
            if (Input.GetMouseButtonUp(0))
            {
                Status = PaperStatus.Back;
                transform.DOLocalMove(new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-15, 15), 0), 0.3f).SetEase(Ease.OutQuad).OnComplete(() => { Status = PaperStatus.Idle; });
            }
            if (Mathf.Abs(transform.localPosition.x) > 170)
            {
                transform.SetAsLastSibling();
                Status = PaperStatus.Slide;
                // Parked target: the local position with y scaled by 0.75, normalized, then
                // stretched so |x| is 600 to 699 and |y| at most 300; from (200, 100) with 650
                // this gives about (650, 244).
                origin = transform.localPosition;
                origin.y *= 0.75f;
                origin = origin.normalized;
                origin *= UnityEngine.Random.Range(600, 700) / Mathf.Abs(origin.x);
                if (Mathf.Abs(origin.y) > 300)
                {
                    origin.y *= 300 / Mathf.Abs(origin.y);
                }
                transform.DOLocalMove(origin, 0.3f).SetEase(Ease.OutQuad).OnComplete(() => { Status = PaperStatus.Idle_Off; });

                Vector3 paperPosition = position.AddZAxis() - transform.position;
                Vector3 originPosition = origin - transform.position;

                // Tilt is the angle between the pointer and target directions folded to 0..90 and
                // scaled by 0.3, so at most 27 degrees; the cross product's sign picks the
                // direction.
                float angle = Vector3.Angle(paperPosition, originPosition);

                bool isLeft = Vector3.Cross(paperPosition, originPosition).z > 0;

                angle = (90 - Mathf.Abs(angle - 90)) * 0.3f;

                if (isLeft)
                    transform.DORotate(new Vector3(0, 0, angle), 0.3f);
                else
                    transform.DORotate(new Vector3(0, 0, -angle), 0.3f);

                transform.DOScale(new Vector3(0.6f, 0.6f, 1), 0.3f).SetEase(Ease.OutQuad);
            }
        }
        if (Status == PaperStatus.Drag_Off)
        {
            if (Input.GetMouseButtonUp(0))
            {
                Status = PaperStatus.Slide;
                // Releasing a dragged parked page slides it back to its parked spot.
                transform.DOLocalMove(origin, 0.2f).SetEase(Ease.OutQuad).OnComplete(() => { Status = PaperStatus.Idle_Off; });
            }
            // A page pulled more than 100 units closer to the local origin than its parked spot
            // returns to the middle and to the front.
            if (origin.magnitude - transform.localPosition.magnitude > 100)
            {
                Status = PaperStatus.Back;
                transform.DOLocalMove(new Vector3(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(-15, 15), 0), 0.3f).SetEase(Ease.OutQuad).OnComplete(() => { Status = PaperStatus.Idle; });
                transform.SetAsLastSibling();
                transform.DORotate(new Vector3(0, 0, UnityEngine.Random.Range(-4, 4)), 0.3f);
                transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutQuad);
            }
        }
    }
}
