/*
 * Drives a notice popup that either hosts a prefab loaded from an asset bundle or shows scrollable
 * text, and then shows a reward button or an OK button. Start fills a NoticeData and lays out the
 * body. OnClose, wired to the buttons, grants the reward with a short diamond animation before
 * destroying the popup, or destroys it at once when there is no reward.
 */
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Notice;
using DG.Tweening;
using JallaRio.Framework.Manager;
using UnityEngine;
using UnityEngine.UI;
using UUNI.Utilities;
using Debug = UUNI.Utilities.Debugger;

namespace JallaRio.Controllers
{
    public class NoticeController : MonoBehaviour
    {
        private NoticeData _noticeData;

        // Use this for initialization
        void Start()
        {
            _noticeData = new NoticeData
            {
                Reward = 3,
                Body = @"最近更新："
            };
            if(!string.IsNullOrEmpty(_noticeData.AssetBundleName))
            {
                transform.Find("Body").gameObject.SetActive(false);

                // The bundle prefab replaces the built-in Body and is parented with
                // worldPositionStays false so it keeps its local layout.
                var go = PrefabManager.AbInstantiate<GameObject>("NoticeBody", _noticeData.AssetBundleName, "Notice/"+_noticeData.AssetBundleName);

                go.transform.SetParent(transform,false);
            }
            else
            {
                transform.Find("Body").gameObject.SetActive(true);

                var t = transform.Find("Body/Panel/Text").GetComponent<Text>();
                t.text = _noticeData.Body;
                // Text is fixed at 599 wide and grown to its preferred height; under 360 tall it
                // fits without scrolling, so scrolling and the scrollbar are turned off and the
                // text sits at 200 minus half its height, e.g. 100 tall gives y 150.
                t.rectTransform.sizeDelta = new Vector2(599, t.preferredHeight);
                if(t.rectTransform.sizeDelta.y<360)
                {
                    t.transform.parent.GetComponent<ScrollRect>().enabled = false;
                    t.rectTransform.anchoredPosition = new Vector2(4, 200 - t.preferredHeight*0.5f);
                    transform.Find("Body/Scrollbar").gameObject.SetActive(false);
                }
            }

            if (_noticeData.Reward > 0)
            {
                transform.Find("btn_reward").gameObject.SetActive(true);
                transform.Find("btn_ok").gameObject.SetActive(false);
            }
            else
            {
                transform.Find("btn_reward").gameObject.SetActive(false);
                transform.Find("btn_ok").gameObject.SetActive(true);
            }
        }

        private bool exiting = false;
        public void OnClose(GameObject btn)
        {
            if (_noticeData.Reward > 0)
            {
                if (exiting)
                    return;
                // Guard so repeated clicks during the animation cannot grant the reward twice.
                exiting = true;
                var diamond = btn.transform.Find("Diamond");
                var image = diamond.GetComponent<Image>();
                // The reward is credited when the fade ends at 0.95 s, before the one-second move
                // finishes and destroys the popup.
                image.DOFade(0, 0.4f).SetDelay(0.55f).OnComplete(() => { GameDataManager.Income(CurrencyType.Diamond, _noticeData.Reward, IncomeReason.Notice); });
                diamond.DOLocalMoveY(180, 1f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    Destroy(gameObject);
                });
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
