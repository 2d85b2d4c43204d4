/*
 * Shows the current GameDataManager.NoticeData as a scene, with either a body loaded from an asset
 * bundle or plain scrolling text, plus a reward or OK button. Notices are recorded as read in
 * NoticeMarkRead, keyed by notice id with the login server time. The scene closes at once when
 * there is no notice, or when a show-once notice has already been read.
 */
using DG.Tweening;
using JallaRio.Framework.Controller;
using JallaRio.Framework.Manager;
using Assets.Farm.Scripts.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Controller
{
    public class NoticeSceneController : BaseSceneController
    {
        private Transform _notice;

        private bool _exiting;

        protected override void Start()
        {
            // && binds tighter than ||, so the read check applies only to OnlyOnce notices.
            if (GameDataManager.NoticeData == null || GameDataManager.NoticeData.AutoPopUp == Notice.AutoPopUp.OnlyOnce && GameDataManager.GameData.NoticeMarkRead.ContainsKey(GameDataManager.NoticeData.Id))
            {
                Close();
                return;
            }

            _notice = transform.Find("Mask/Notice");
            if (!string.IsNullOrEmpty(GameDataManager.NoticeData.AssetBundleName))
            {
                _notice.Find("Body").gameObject.SetActive(false);
                var body = PrefabManager.AbInstantiate<GameObject>("NoticeBody", GameDataManager.NoticeData.AssetBundleName, "Notice/" + GameDataManager.NoticeData.AssetBundleName);
                body.transform.SetParent(_notice, false);
            }
            else
            {
                _notice.Find("Body").gameObject.SetActive(true);
                var text = _notice.Find("Body/Panel/Text").GetComponent<Text>();
                text.text = GameDataManager.NoticeData.Body;
                // The text is 599 wide and as tall as it needs. Under 360 high it fits without
                // scrolling, so the scroll rect and scrollbar are turned off.
                text.rectTransform.sizeDelta = new Vector2(599, text.preferredHeight);
                if (text.rectTransform.sizeDelta.y < 360)
                {
                    text.transform.parent.GetComponent<ScrollRect>().enabled = false;
                    _notice.Find("Body/Scrollbar").gameObject.SetActive(false);
                }
                // Example: a preferred height of 300 gives an anchored y of 50.
                text.rectTransform.anchoredPosition = new Vector2(4, 200 - text.preferredHeight * 0.5f);
            }
            // Must run before the read mark below, which adds this id and would otherwise hide the
            // reward button.
            if (GameDataManager.NoticeData.Reward > 0 && !GameDataManager.GameData.NoticeMarkRead.ContainsKey(GameDataManager.NoticeData.Id))
            {
                _notice.Find("btn_reward").gameObject.SetActive(true);
                _notice.Find("btn_ok").gameObject.SetActive(false);
                _notice.Find("btn_reward/Diamond/Amount").GetComponent<Text>().text = GameDataManager.NoticeData.Reward.ToString();
            }
            else
            {
                _notice.Find("btn_reward").gameObject.SetActive(false);
                _notice.Find("btn_ok").gameObject.SetActive(true);
            }

            // Only rewarded or OnlyOnce notices are recorded, so other notices pop up every time.
            if (!GameDataManager.GameData.NoticeMarkRead.ContainsKey(GameDataManager.NoticeData.Id))
            {
                if (GameDataManager.NoticeData.Reward > 0 || GameDataManager.NoticeData.AutoPopUp == Notice.AutoPopUp.OnlyOnce)
                {
                    GameDataManager.GameData.NoticeMarkRead.Add(GameDataManager.NoticeData.Id, GameDataManager.LoginServerTime);
                }
            }
            base.Start();
        }

        public void OnReward(GameObject btn)
        {
            if (GameDataManager.NoticeData.Reward > 0)
            {
                // _exiting blocks a second click. The diamonds are credited when the fade ends
                // (0.55 s delay plus 0.4 s), and the scene closes after the 1 second upward move.
                if (_exiting) return;
                _exiting = true;

                var diamond = btn.transform.Find("Diamond");
                diamond.GetComponent<Image>().DOFade(0f, .4f).SetDelay(.55f).OnComplete(() =>
                {
                    GameDataManager.Income(CurrencyType.Diamond, GameDataManager.NoticeData.Reward, IncomeReason.Notice);
                });
                diamond.DOLocalMoveY(180, 1f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    Close();
                });
            }
        }

        public void OnClose()
        {
            Close();
        }
    }
}
