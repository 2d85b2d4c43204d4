namespace JallaRio.ServiceClient {
    public class ServiceConfig {
        /// <summary>
        /// Root urls for the live and development login servers.
        /// </summary>
        public const string LoginServerRootUrl = "https://login.example/api";
        public const string LoginServerDevelopmentRootUrl = "https://login-dev.example/api";
        public const ushort ChatServerVersion = 2;
        public const ushort StallServerVersion = 3;
    }
}
