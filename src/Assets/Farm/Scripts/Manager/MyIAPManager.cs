/*
 * Bridges Unity IAP to the game economy. Awake registers every entry of ConfigModel.IapConfigs as
 * a consumable product and starts asynchronous initialization. OnInitialized then stores the
 * controller and extension provider, which OnPurchaseClicked and RestorePurchases need. When a
 * purchase arrives, ProcessPurchase validates the receipt locally and screens the transaction ID
 * through CheckTransactionId, which sets the shared _isCheat and _isSandBox flags. It then credits
 * currency or promotion gifts, reports analytics and tracking, and returns Complete, while failed
 * checks show a contact dialog from IapCheating instead of granting anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Farm.Scripts.Config;
using Assets.Farm.Scripts.Data;
using Assets.Farm.Scripts.Helper;
using JallaRio.Components;
using JallaRio.Framework;
using JallaRio.Manager;
using JallaRio.ServiceClient.Models;
using Language;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UUNI.Utilities;
using Debug = UUNI.Utilities.Debugger;
using Object = UnityEngine.Object;

namespace Assets.Farm.Scripts.Manager
{
    public class MyIAPManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Static handle to the instance, assigned in Awake; if several instances exist, the last
        /// one to wake wins.
        /// </summary>
        public static MyIAPManager Init;

        private IStoreController _controller;
        private IExtensionProvider _extensions;

        public Product[] Products;

        /// <summary>
        /// True only after OnInitialized has stored both the controller and the extension provider;
        /// it stays false if initialization fails.
        /// </summary>
        public bool IsInitialized
        {
            get { return _controller != null && _extensions != null; }
        }

        /// <summary>
        /// Raised from OnInitialized with true when the store returned a product array;
        /// OnInitializeFailed does not raise it.
        /// </summary>
        public static Action<bool> OnIapInitialized;

        private void Awake()
        {
            Init = this;

            // Cloud catalog is off, so the store knows only the products added from the local
            // config below.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.useCloudCatalog = false;

            foreach (var kv in ConfigModel.IapConfigs)
            {
                // Each product is registered under its config key as a consumable, with per-store
                // IDs trimmed of whitespace; that key comes back as definition.id in
                // ProcessPurchase and is used to look the config up again.
                builder.AddProduct(kv.Key, ProductType.Consumable, new IDs() {
                    { kv.Value.GooglePlay.Trim(), GooglePlay.Name },
                    { kv.Value.AppStore.Trim(), AppleAppStore.Name },
                    { kv.Value.Wp.Trim(), WinRT.Name }
                });
            }

            // Initialization is asynchronous; the result arrives in OnInitialized or
            // OnInitializeFailed, and nothing can be bought before then.
            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _controller = controller;
            _extensions = extensions;
            Products = controller.products.all;

            if (OnIapInitialized != null)
                OnIapInitialized(Products != null);

            Debug.Debug("IAP initialize success");
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Error("IAP initialize failed by {0}", error);
        }

        /// <summary>
        /// Per-purchase flags shared between CheckTransactionId, which resets and sets them, and
        /// ProcessPurchase, which reads them right after.
        /// </summary>
        private bool _isCheat = false;
        private bool _isSandBox = false;
        /// <summary>
        /// 购买处理器，当发起购买后，购买结果由此处理
        /// </summary>
        /// <param name="e">购买事件，通过e.purchasedProduct可以获取到当前购买的内容</param>
        /// <returns>处理结果</returns>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // success stays true unless receipt validation throws; storeName and storeProductId
            // are fixed to the Google Play entry and only feed TrackingManager.Pay2, and the
            // lookup throws if definition.id has no IapConfigs entry.
            var success = true;
            var storeName = "GooglePlay";
            var storeProductId = ConfigModel.IapConfigs[e.purchasedProduct.definition.id].GooglePlay;
            // Validator built from the Google Play and Apple tangle data and the bundle
            // identifier; Validate throws IAPSecurityException when a receipt does not check out,
            // and other exception types are not caught here.
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
            try
            {
                // 在支持收据验证的平台上本地验证收据。
                var result = validator.Validate(e.purchasedProduct.receipt);

                // 验证收据。
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    Debug.Debug(productReceipt.productID);
                    Debug.Debug(productReceipt.purchaseDate.ToString(CultureInfo.InvariantCulture));
                    Debug.Debug(productReceipt.transactionID);
                }
            }
            catch (IAPSecurityException)
            {
                Debug.Debug("Invalid receipt, not unlocking content");
                success = false;
            }

            // Must run before the branch below because it resets both flags for this transaction;
            // an ID not starting with "GPA" marks the purchase as cheating even after a valid
            // receipt.
            CheckTransactionId(e);

            // A failed receipt goes to the else branch and a flagged ID returns early; either way
            // IapCheating shows the contact dialog and nothing is credited, yet the result is
            // still Complete so the store treats the transaction as finished.
            if (success || _isSandBox)
            {
                if (_isCheat)
                {
                    IapCheating();
                    return PurchaseProcessingResult.Complete;
                }

                // Product IDs are matched by substring in this order: Gift, then Money, then
                // Diamond, so an ID containing "Gift" is handled only as a promotion.
                if (e.purchasedProduct.definition.id.Contains("Gift"))
                {
                    var did = e.purchasedProduct.definition.id;
                    // A gift needs a promotion whose Id equals the product ID; with no match,
                    // nothing is credited.
                    var bonus = GameDataManager.Promotions.Where(p => p.Id == did).FirstOrDefault();
                    if (bonus != null)
                    {
                        if (ConfigModel.IapConfigs.ContainsKey(did))
                        {
                            var config = ConfigModel.IapConfigs[did];
                            var amount = config.Amount;
                            // The configured amount is scaled by the promotion's bonus rate and
                            // rounded, e.g. Amount 100 with BounesRate 0.25 gives 125.
                            amount = Mathf.RoundToInt(amount * (1 + bonus.BounesRate));
                            GameDataManager.Income(config.Currency, amount, IncomeReason.IAP);

                            var dGifts = new List<string>();
                            // Only Decoration-group building materials and Purse items are
                            // granted; other gift types and non-decoration buildings are skipped
                            // and left out of the analytics string.
                            for (var i = 0; i < bonus.Gift.Count; i++)
                            {
	                            switch ((PromotionActionType) bonus.Gift[i].Type)
	                            {
		                            case PromotionActionType.BuildingMaterial:

			                            var buildingConfig = ConfigModel.BuildingConfigs[bonus.Gift[i].Id];
			                            if (buildingConfig.Group == (int)CategoryType.Decoration)
			                            {
				                            // Decoration gifts stack onto an existing storage
				                            // entry with the same ID, raising both StorageCount
				                            // and TotalCount by MaxAmount, or create a new entry
				                            // when none exists.
				                            var ds = GameDataManager.MyGameData.DecorationStorage.Find(d => d.ID == bonus.Gift[i].Id);
				                            if (ds == null)
				                            {
					                            ds = new DecorationStorageData()
					                            {
						                         ID = bonus.Gift[i].Id,
						                         StorageCount = bonus.Gift[i].MaxAmount,
						                         TotalCount = bonus.Gift[i].MaxAmount,  
					                            };
					                            GameDataManager.MyGameData.DecorationStorage.Add(ds);
				                            }
				                            else
				                            {
					                            ds.StorageCount += bonus.Gift[i].MaxAmount;
					                            ds.TotalCount += bonus.Gift[i].MaxAmount;
				                            }
				                            // Each granted gift is recorded as Type-Id-MaxAmount;
				                            // the entries are later joined with '|'.
				                            dGifts.Add(string.Format($"{bonus.Gift[i].Type}-{bonus.Gift[i].Id}-{bonus.Gift[i].MaxAmount}"));
			                            }
				                           
			                            break;
		                            case PromotionActionType.Purse:
				                            GameDataManager.ChangeInventory(bonus.Gift[i].Id, bonus.Gift[i].MaxAmount);
				                            dGifts.Add(string.Format($"{bonus.Gift[i].Type}-{bonus.Gift[i].Id}-{bonus.Gift[i].MaxAmount}"));
			                            break;
	                            }
                            }

                            // Analytics fires only when the store-specific ID differs from the
                            // config key; the other branches and the AppsFlyer report use the same
                            // guard.
                            if (e.purchasedProduct.definition.storeSpecificId !=
                                e.purchasedProduct.definition.id)
                                AnalyticsManager.BuyIapEvent(e.purchasedProduct.transactionID,
                                    e.purchasedProduct.definition.storeSpecificId, 0, amount, bonus.Tag,
                                    dGifts.Count > 0 ? string.Join("|", dGifts.ToArray()) : string.Empty);
                        }
                    }
                }
                else if (e.purchasedProduct.definition.id.Contains(CurrencyType.Money.ToString()))
                {
                    // The coin amount comes from the numeric part of the product ID via GetNumeric
                    // rather than from config; int.Parse throws if that part is empty or not a
                    // number.
                    var amount = int.Parse(e.purchasedProduct.definition.id.GetNumeric());
                    GameDataManager.Income(CurrencyType.Money, amount, IncomeReason.IAP);
                    // Marks the player as a payer and keeps each transaction ID at most once in
                    // PayOrderId.
                    GameDataManager.MyGameData.Pay = true;
                    if (!GameDataManager.MyGameData.PayOrderId.Contains(e.purchasedProduct.transactionID))
                    {
	                    GameDataManager.MyGameData.PayOrderId.Add(e.purchasedProduct.transactionID);
                    }

                    if (e.purchasedProduct.definition.storeSpecificId != e.purchasedProduct.definition.id)
                    {
	                    AnalyticsManager.BuyIapEvent(e.purchasedProduct.transactionID,
		                    e.purchasedProduct.definition.storeSpecificId, amount, 0);
                        if (!_isSandBox)
                        {
	                        // Tracking is skipped for sandbox purchases; the balance passed is
	                        // read after Income has added the amount.
	                        TrackingManager.Init.Pay2(e.purchasedProduct.transactionID, storeName, storeProductId, amount, CurrencyType.Money.ToString(), amount, GameDataManager.MyGameData.Money);
                        }
                    }
                    MessageBox.Show("Money +" + amount);
                }
                else if (e.purchasedProduct.definition.id.Contains(CurrencyType.Diamond.ToString()))
                {
                    var amount = int.Parse(e.purchasedProduct.definition.id.GetNumeric());
                    GameDataManager.Income(CurrencyType.Diamond, amount, IncomeReason.IAP);

                    if (e.purchasedProduct.definition.storeSpecificId != e.purchasedProduct.definition.id)
                    {
                        AnalyticsManager.BuyIapEvent(e.purchasedProduct.transactionID,
                            e.purchasedProduct.definition.storeSpecificId, 0, amount);
                        if (!_isSandBox)
                        {
	                        TrackingManager.Init.Pay2(e.purchasedProduct.transactionID, storeName, storeProductId, amount, CurrencyType.Diamond.ToString(), amount, GameDataManager.MyGameData.Diamond);   
                        }
                    }
                    MessageBox.Show("Diamond +" + amount);
                }

                // After a purchase that passes the checks, the RateUs popup opens if the player
                // has not rated and the popup time is still DateTime.MinValue.
                if (GameDataManager.MyGameData.IsRateUs == false && GameDataManager.MyGameData.PopupRateTime == DateTime.MinValue)
                {
                    Game.Current.SceneManager.Popup("RateUs");
                }

                if (!_isSandBox)
                {
                    if (e.purchasedProduct.definition.storeSpecificId != e.purchasedProduct.definition.id)
                    {
                        UnityEngine.Debug.Log($"Sandbox = {_isSandBox}, Id = {e.purchasedProduct.definition.id}, StoreId = {e.purchasedProduct.definition.storeSpecificId}");
                        // AppsFlyer receives the configured Price, not the credited amount.
                        AppsFlyerController.AppsFlyerPurchaseTrack(e.purchasedProduct.transactionID,ConfigModel.IapConfigs[e.purchasedProduct.definition.id].Price);
                    }
                }
            }
            else
            {
                IapCheating();
            }
            return PurchaseProcessingResult.Complete;
        }

        private void IapCheating()
        {
            // Builds a two-button dialog: Contact opens a support email whose subject carries a
            // VIP tag when applicable, the player's short ID, platform and app version, while
            // Close only dismisses.
            var content = LanguageService.GetFromFile("UI", "IapCheating", "Your behavior can not be confirmed, please contact us for clarification.");
            var confirm = new MessageBox.MessageBoxOption()
            {
                Title = LanguageService.GetFromFile("UI", "Contact", "Contact Us"),
                Action = () =>
                {
                    PackageManager.ContactUs(GameDataManager.Email,
                        $"{(GameDataManager.Vip?"[VIP]":string.Empty)}Barn Story IAP - {GameDataManager.MyPlayerData.ShortId}-{PackageManager.GetPlatform()}-{Application.version}",
                        string.Empty);
                }
            };

            var cancel = new MessageBox.MessageBoxOption()
            {
                Title = LanguageService.GetFromFile("UI", "Close", "Close")
            };

            MessageBox.Show(content, confirm, cancel);
        }

        /// <summary>
        /// 验证交易的真实性
        /// </summary>
        private void CheckTransactionId(PurchaseEventArgs e)
        {
            // Both flags are reset on every call so the state from a previous purchase never
            // carries over.
            _isCheat = false;
            _isSandBox = false;
            if (!e.purchasedProduct.transactionID.StartsWith("GPA"))
            {
                _isCheat = true;
            }
        }

        /// <summary>
        /// Restoring is attempted only on iOS and macOS players after initialization; restored
        /// items come back through ProcessPurchase like new purchases.
        /// </summary>
        public void RestorePurchases()
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized)
            {
                UnityEngine.Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                UnityEngine.Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = _extensions.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) => {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    UnityEngine.Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }

            else
            {
                UnityEngine.Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// Only logs the failure; no state changes and no dialog.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.Error("Make purchase for {0} failed by {1}", i.definition.id, p);
        }

        /// <summary>
        /// 发起购买，可使用更高级的包装进行购买请求或者直接购买
        /// </summary>
        public void OnPurchaseClicked(string productId)
        {
            // Precondition: initialization must have finished, since _controller is null until
            // OnInitialized; the outcome arrives later in ProcessPurchase or OnPurchaseFailed.
            _controller.InitiatePurchase(productId);
        }
    }
}
