/*
 * Response model wrapping a list of NeedHelpItem entries, which may be null.
 */
using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    
    public class NeedHelpItemsResponse {
        public NeedHelpItemsResponse() {
        }

        public List<NeedHelpItem> Items { get; set; }
    }
}
