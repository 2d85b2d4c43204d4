using System;
using UnityEngine;

namespace UUNI.Utilities
{
    /// <summary>
    /// What the game knows about its own package and device, and the store and mail links it opens.
    /// </summary>
    public static class PackageManager
    {
        /// <summary>
        /// The platform name the servers and the packaged file list use: "Android", "iOS", or the
        /// engine's platform name elsewhere.
        /// </summary>
        public static string GetPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                default:
                    return Application.platform.ToString();
            }
        }

        public static string GetAppVersion()
        {
            return Application.version;
        }

        /// <summary>
        /// The device's own id, the same on every run on this device.
        /// </summary>
        public static string GetDeviceId()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        public static string GetOSVersion()
        {
            return SystemInfo.operatingSystem;
        }

        public static string GetPackageName()
        {
            return Application.identifier;
        }

        /// <summary>
        /// Opens a new mail to the given address with the subject and body filled in.
        /// </summary>
        public static void ContactUs(string email, string subject, string body)
        {
            Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}",
                email, Uri.EscapeDataString(subject ?? string.Empty), Uri.EscapeDataString(body ?? string.Empty)));
        }

        /// <summary>
        /// Opens the store page of the given app: the iOS App Store id on iOS, the package name on
        /// Android and elsewhere.
        /// </summary>
        public static void RateUs(string appId)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Application.OpenURL("itms-apps://itunes.apple.com/app/id" + appId);
            }
            else
            {
                Application.OpenURL("market://details?id=" + appId);
            }
        }
    }
}
