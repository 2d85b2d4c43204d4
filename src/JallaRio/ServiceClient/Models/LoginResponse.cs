/*
 * Data model for the login reply. It carries the server time, storage URIs and service root URLs,
 * config and asset details, the player's data, update and sandbox flags, a notice, and lists of
 * promotions and sign events. There is no logic; every member is a settable property, so any
 * member left unset keeps its default of null, false, 0 or DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    public class LoginResponse {
        public DateTime ServerTime { get; set; }
        public string UploadMapDataSasUri { get; set; }
        public string DownloadMapDataSasUri { get; set; }
        public string VoiceSasUri { get; set; }
        public string ErrorReportSasUri { get; set; }
        public string AnalyticsSasUri { get; set; }
        public string PostServerRootUrl { get; set; }
        public string LoadBalanceRootUrl { get; set; }
        public string SyncTimeRootUrl { get; set; }
        public string ExchangeRootUrl { get; set; }
        public string AccountRootUrl { get; set; }
        public string HelpRootUrl { get; set; }
        public string LeaderboardRootUrl { get; set; }
        public string ShipOrderLeaderboardRootUrl { get; set; }
        public string ConfigSasUri { get; set; }
        public int ConfigVersion { get; set; }
        public string AssetsBundleSasUri { get; set; }
        public PlayerData PlayerData { get; set; }
        public bool ForceUpdate { get; set; }
        public bool AllowSandbox { get; set; }
        /// <summary>
        /// The notice type comes from another namespace and is written fully qualified here.
        /// </summary>
        public Assets.Farm.Scripts.Notice.NoticeData Notice { get; set; }
        public PromotionItem FirstBuy { get; set; }
        public List<PromotionItem> Promotions { get; set; }
        public List<SignEventData> SignEvents { get; set; }
    }
}
