/*
 * Response model wrapping the list of PostItem listings.
 */
using System.Collections.Generic;

namespace JallaRio.ServiceClient.StallService.Responses {
    public class PostResponse {

        public List<PostItem> Items { get; set; }
    }
}
