using UnityEngine;
using System.Collections.Generic;
using UUNI.Utilities;

public class AppsFlyerController : MonoBehaviour {
    // Use this for initialization
    void Start () {
        // Kept across scene loads so the tracker is set up only once.
        DontDestroyOnLoad(gameObject);
        /* Mandatory - set your AppsFlyer's Developer key. */
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
        /* For detailed logging */
        if (JallaRio.Framework.Game.Current.DevelopmentBuild)
        {
            // Development builds send to sandbox with verbose logging; release builds leave
            // sandbox unset.
            AppsFlyer.setIsDebug(true);
            AppsFlyer.setIsSandbox(true);
        }
        else
        {
            AppsFlyer.setIsDebug(false);
        }
        /* Mandatory - set your app ID */
        AppsFlyer.setAppID("YOUR_APP_ID");

        /* For getting the conversion data in Android, you need to add the "AppsFlyerTrackerCallbacks" listener.*/
        AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");

        /* For in app purchase validation for Android, you need to add the "AppsFlyerTrackerCallbacks" listener.*/
        AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure");

        // Sets the GCM project number on the SDK, which is used for Android push.
        AppsFlyer.setGCMProjectNumber("GCM_Project_Number");
    }

    public static void SetUserId(string id)
    {
        // Empty IDs are ignored so no blank user ID is sent.
        if (string.IsNullOrEmpty(id))
        {
            return;
        }
        AppsFlyer.setCustomerUserID(id);
    }

    public static void AppsFlyerPurchaseTrack(string transactionId, string price)
    {
        // Purchases are tracked only with a transaction ID, though the ID itself is not sent.
        if (!string.IsNullOrEmpty(transactionId))
        {
            Dictionary<string, string> eventValue = new Dictionary<string, string>();
            // The revenue is always reported in USD and counted as one unit.
            eventValue.Add("af_currency", "USD");
            eventValue.Add("af_revenue", price);
            eventValue.Add("af_quantity", "1");

            AppsFlyer.trackRichEvent("af_purchase", eventValue);
            Debugger.Debug("AppsFlyerPurchaseTrack");
        }
    }
}
