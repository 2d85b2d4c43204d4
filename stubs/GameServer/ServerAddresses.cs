// Stand-in for the addresses of the game's servers: every root URL, SAS address and socket port
// the login and load-balance answers give, all on this machine.
namespace GameServer
{
    public class ServerAddresses
    {
        /// <summary>
        /// The query that ends every SAS address (the storage version; signatures are not checked).
        /// </summary>
        public const string Sas = "?sv=2019-02-02";

        public ServerAddresses(int port, int chatPort, int stallPort)
        {
            Port = port;
            ChatPort = chatPort;
            StallPort = stallPort;
        }

        public const string Host = "localhost";

        public int Port { get; private set; }
        public int ChatPort { get; private set; }
        public int StallPort { get; private set; }

        public string BaseUrl
        {
            get { return "https://" + Host + ":" + Port; }
        }

        public string LoginUrl
        {
            get { return BaseUrl + "/api"; }
        }

        public string Root(string name)
        {
            return BaseUrl + "/" + name;
        }

        public string Blob(string path)
        {
            return BaseUrl + "/blob/" + path + Sas;
        }

        public string Table(string name)
        {
            return BaseUrl + "/table/" + name + Sas;
        }
    }
}
