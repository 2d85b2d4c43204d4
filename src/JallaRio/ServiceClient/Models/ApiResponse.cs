/*
 * Plain data holder pairing a numeric error code with a string payload.
 */
namespace JallaRio.ServiceClient.Models {
    
    public class ApiResponse {

        public int ErrorCode { get; set; }
        public string Data { get; set; }
    }
}
