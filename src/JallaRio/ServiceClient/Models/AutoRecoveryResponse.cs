/*
 * Response model carrying only a device identifier string.
 */
namespace JallaRio.ServiceClient.Models {
    
    public class AutoRecoveryResponse {

        public string DeviceId { get; set; }
    }
}
