/*
 * Runs the in-app purchase store screen, with one page for coins and one for diamonds. Start
 * resolves the page objects, shows a wait overlay and subscribes to MyIAPManager.OnIapInitialized.
 * OnActivated reads the "Currency" parameter, defaulting to Diamond, and calls Refresh, as do tab
 * clicks and the IAP initialization callback. Refresh switches the page, title and tab highlight.
 * Until products exist it keeps the overlay up and later reports a failure. Once products exist it
 * fills numbered "jinbiN" slots from products whose id contains the page name.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Farm.Scripts.Helper;
using Assets.Farm.Scripts.Manager;
using JallaRio.AssetFrameWork;
using JallaRio.Components;
using JallaRio.Framework.Controller;
using Language;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Farm.Scripts.Controller
{
    public class IAPSceneController : BaseSceneController
    {
        public Transform BtnCoinsOn;
        public Transform BtnDiamondsOn;

        private CurrencyType _page;
        private GameObject _wait;
        private GameObject _moneyPage;
        private GameObject _diamondPage;
        private Text _title;
        private Transform _roTransform;

        protected override void Start()
        {
            // Runs before any Refresh, so the overlay covers the page from the start until
            // products arrive.
            CreateWaitBar();
            _moneyPage = transform.Find("Mask/IAP/jinbi").gameObject;
            _diamondPage = transform.Find("Mask/IAP/zuanshi").gameObject;
            _title = transform.FindChild("Mask/IAP/Title").GetComponent<Text>();
            MyIAPManager.OnIapInitialized += Init;
            base.Start();
        }

        private void CreateWaitBar()
        {
            Transform wait = transform.FindChild("Mask/wait");
            if (wait != null)
            {
                _wait = wait.gameObject;
                _wait.SetActive(true);
            }
            else
            {
                // Builds a full-stretch rect as the last child of Mask, so its 40%-alpha black
                // image draws over the rest of the store.
                _wait = new GameObject();
                _wait.name = "wait";
                _wait.transform.SetParent(transform.Find("Mask"));
                _wait.transform.SetAsLastSibling();
                RectTransform rt = _wait.AddComponent<RectTransform>();
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.anchoredPosition= Vector2.zero;
                rt.offsetMax = Vector2.zero;
                rt.offsetMin = Vector2.zero;
                rt.localScale= Vector3.one;
                Image image = _wait.AddComponent<Image>();
                image.color = new Color(0,0,0,0.4f);
                // The spinner is built only outside Primary (packaged) resources, since it loads its sprite
                // from the "texture/share" asset bundle.
                if (Game.ResourcesFile != JallaRio.Framework.Game.ResourcesFiles.Primary)
                {
                    GameObject rotate= new GameObject();
                    rotate.name = "rotate";
                    rotate.transform.SetParent(_wait.transform);
                    Image rotateImage = rotate.AddComponent<Image>();
                    rotateImage.rectTransform.anchoredPosition = Vector2.zero;
                    rotateImage.rectTransform.localScale= Vector3.one;
                    MyAssetBundle ab = AssetManager.Instance.LoadAssetBundle("texture/share");
                    // SingleOrDefault leaves the sprite null when no sprite is named "waiting",
                    // and throws when more than one is.
                    Sprite[] spArray = ab.assetBundle.LoadAllAssets<Sprite>();
                    rotateImage.sprite = spArray.SingleOrDefault(s => s.name == "waiting");
                    rotateImage.SetNativeSize();
                    _roTransform = rotate.transform;
                    StartCoroutine(WaitRo());
                }
            }
        }

        /// <summary>
        /// Turns the spinner -360 degrees per second about Z, one clockwise turn per second. The
        /// loop ends once the overlay is inactive or the spinner transform is gone.
        /// </summary>
        private IEnumerator WaitRo()
        {
            while (_wait.activeSelf && _roTransform != null)
            {
                _roTransform.Rotate(new Vector3(0,0,-360)*Time.deltaTime);
                yield return null;
            }
        }

        protected override void OnDestroy()
        {
            // Removing the handler keeps the static event from calling Refresh on this destroyed
            // controller.
            MyIAPManager.OnIapInitialized -= Init;
        }

        /// <summary>
        /// The success flag is ignored; Refresh itself checks whether products exist.
        /// </summary>
        private void Init(bool secc)
        {
            Refresh();
        }

        /// <summary>
        /// Started once per Refresh that finds no products. The message only appears if products
        /// are still null ten seconds later.
        /// </summary>
        IEnumerator DelayMsg()
        {
            yield return new WaitForSeconds(10);
            if (MyIAPManager.Init.Products == null)
            {
                MessageBox.Show(LanguageService.GetFromFile("UI", "IAPFailed", "Load Product"));
            }
        }


        protected override void OnActivated()
        {
            _page = GetParam<CurrencyType>("Currency", CurrencyType.Diamond);
            Refresh();
            base.OnActivated();
        }

        public void OnPageClick(int pageName)
        {
            // The int comes from UI button setup. Any value other than Money falls into the
            // diamond branch of Refresh.
            _page = (CurrencyType)pageName;
            Refresh();
        }

        private void Refresh()
        {
            SwitchButtonMoveEffects();
            GameObject desireModel;
            switch (_page)
            {
                case CurrencyType.Money:
                    _title.GetComponent<LanguageText>().SetText("UI", "MoreCoins", "More Coins!");
                    desireModel = _moneyPage;
                    _diamondPage.SetActive(false);
                    break;
                default:
                    _title.GetComponent<LanguageText>().SetText("UI", "MoreDiamonds", "More Diamonds!");
                    desireModel = _diamondPage;
                    _moneyPage.SetActive(false);
                    break;
            }
            // Each branch deactivates the other page, so only the chosen page is visible.
            desireModel.SetActive(true);
            if (MyIAPManager.Init.Products == null)
            {
                _wait.SetActive(true);
                StartCoroutine(DelayMsg());
                return;
            }
            _wait.SetActive(false);
            // Product ids must contain the enum name, such as "Money" or "Diamond". They are
            // sorted by the integer parsed from their numeric part, so slot 1 gets the smallest.
            var products =
                MyIAPManager.Init.Products.Where(p => p.definition.id.Contains(_page.ToString()))
                    .OrderBy(p => int.Parse(p.definition.id.GetNumeric()))
                    .ToList();
            // Slots are 1-based and named "jinbi" on both pages. One slot is needed per matching
            // product, or Find returns null.
            for (int i = 1; i <= products.Count; i++)
            {
                string productId = products[i - 1].definition.id;
                desireModel.transform.Find("jinbi" + i + "/Text_Price").GetComponent<Text>().text =
                    products[i - 1].metadata.localizedPriceString;
                desireModel.transform.Find("jinbi" + i + "/Text_Quantity").GetComponent<Text>().text =
                    products[i - 1].metadata.localizedTitle.GetNumeric();
                // The quantity is written to both the outer and the nested Text_Quantity.
                desireModel.transform.Find("jinbi" + i + "/Text_Quantity/Text_Quantity").GetComponent<Text>().text =
                   products[i - 1].metadata.localizedTitle.GetNumeric();
                var trans = desireModel.transform.Find("jinbi" + i);
                var btn = trans.GetComponent<Button>();
                // A Button is added only when the slot has none, so the listener is attached once.
                // The product id captured on that first pass stays bound to the slot.
                if (btn == null)
                {
                    btn = trans.gameObject.AddComponent<Button>();
                    btn.onClick.AddListener(() =>
                        {
                            OnPurchaseClicked(productId);
                        });
                }
            }
        }

        public void OnClose()
        {
            Close(false);
        }

        public void OnPurchaseClicked(string productId)
        {
            MyIAPManager.Init.OnPurchaseClicked(productId);
        }

        /// <summary>
        /// Shows the highlighted tab image that matches _page and hides the other.
        /// </summary>
        private void SwitchButtonMoveEffects()
        {
            if (_page == CurrencyType.Money)
            {
                BtnCoinsOn.gameObject.SetActive(true);
                BtnDiamondsOn.gameObject.SetActive(false);
            }
            else
            {
                BtnCoinsOn.gameObject.SetActive(false);
                BtnDiamondsOn.gameObject.SetActive(true);
            }
        }
    }
}
