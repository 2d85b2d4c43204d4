/*
 * Response model listing, as strings, the entries that failed.
 */
using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    
    public class DeleteHelpResponse {
        public List<string> FailedList { get; set; }
    }
}
