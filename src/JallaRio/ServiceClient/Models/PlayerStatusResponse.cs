/*
 * Response model holding a single HasSelling flag and nothing else.
 */
namespace JallaRio.ServiceClient.Models {
    public class PlayerStatusResponse {
        public bool HasSelling { get; set; }
    }
}
