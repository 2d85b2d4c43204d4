using System;

namespace JallaRio.ServiceClient {
    public class ServiceConfig {
        /// <summary>
        /// Root urls for the live and development login servers; the LOGIN_SERVER_URL setting,
        /// where set, replaces both.
        /// </summary>
        public static string LoginServerRootUrl { get { return LoginServerUrlSetting() ?? "https://login.example/api"; } }
        public static string LoginServerDevelopmentRootUrl { get { return LoginServerUrlSetting() ?? "https://login-dev.example/api"; } }
        public const ushort ChatServerVersion = 2;
        public const ushort StallServerVersion = 3;

        static string LoginServerUrlSetting() {
            var url = Environment.GetEnvironmentVariable("LOGIN_SERVER_URL");
            return string.IsNullOrEmpty(url) ? null : url;
        }
    }
}
