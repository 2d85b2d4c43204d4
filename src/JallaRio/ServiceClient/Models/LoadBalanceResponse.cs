/*
 * Response model holding a host name and a port number.
 */
namespace JallaRio.ServiceClient.Models {
    public class LoadBalanceResponse {
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
