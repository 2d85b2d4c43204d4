/*
 * Controls the add-friend dialog. It places its canvas in front of the main camera and fills the
 * recommendation list each time the scene is activated. It also plays a pop-in scale on the
 * background and forwards a typed friend ID to FriendsUiController.
 */
namespace JallaRio.Controllers
{
    using DG.Tweening;
    using JallaRio.Framework.Controller;
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Canvas))]
    public class AddFriendSceneController : BaseSceneController
    {
        public Transform Background;
        public Transform RecommendContent;
        public RecommendController RecommendPrefab;
        public Transform Content;
        public InputField InputFriendID;

        private Transform _searchResultAvator;

        protected override void Start()
        {
            // Caches the first child of Content, so Content must have at least one child when
            // Start runs.
            _searchResultAvator = Content.GetChild(0);

            var canvas = GetComponent<Canvas>();
            
            if (canvas != null)
            {
                // The canvas is switched to camera space before base.Start runs, so it renders
                // with Game.MainCamera.
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = Game.MainCamera;
            }
            
            base.Start();
        }

        protected override void OnActivated()
        {
            //Calculate the number of items that needs to be instantiated and assign them based on data
            var items = RecommendContent.GetComponentsInChildren<RecommendController>(true);
            // Existing child items are reused first; only recommendations beyond that count get
            // new instances, so items are never destroyed here and surplus old ones are hidden.
            var itemCnt = Mathf.Min(RecommendManager.Recommends.Count, items.Length);
            for (var i = 0; i < itemCnt; i++)
            {
                items[i].gameObject.SetActive(true);
                items[i].SetData(RecommendManager.Recommends[i]);
            }
            for (var i = itemCnt; i < items.Length; i++)
            {
                items[i].gameObject.SetActive(false);
            }
            // Example: 5 recommendations and 3 existing items reuse those 3 and instantiate 2
            // more. With 2 recommendations, the third existing item is hidden instead.
            for (var i = itemCnt; i < RecommendManager.Recommends.Count; i++)
            {
                var controller = Instantiate(RecommendPrefab);
                controller.SetData(RecommendManager.Recommends[i]);
                controller.transform.SetParent(RecommendContent, false);
            }
            PlayMoveOutEffects();
            base.OnActivated();
        }

        public void OnCloseClick()
        {
            Close(false);
        }

        public void OnAddClick()
        {
            // The ID is upper-cased before it is sent as a single-element array, so lower-case
            // input yields the same ID.
            var result = InputFriendID.text.ToUpper();
            FriendsUiController.AddFriend(new[] {result}, true, null);
        }

        private void PlayMoveOutEffects()
        {
            Background.localScale = new Vector3(0.8f, 0.8f, 1.0f);
            // The second tween is delayed by the first one's 0.2 s duration. The background goes
            // from 0.8 up to 1.1, then settles to 1 over 0.1 s.
            Background.DOScale(new Vector3(1.1f, 1.1f, 1.0f), 0.2f);
            Background.DOScale(Vector3.one, 0.1f).SetDelay(0.2f);
        }
    }
}
