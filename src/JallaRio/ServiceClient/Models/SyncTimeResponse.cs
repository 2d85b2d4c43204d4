/*
 * Response model carrying only the server's current time.
 */
using System;

namespace JallaRio.ServiceClient.Models {
    public class SyncTimeResponse {
        public DateTime ServerTime { get; set; }
    }
}
