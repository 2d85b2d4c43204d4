/*
 * Data model for a sign event: id, description, play instructions, first and normal points,
 * experience, a daily completion cap, gift packages, and start and end times.
 */
using System;
using System.Collections.Generic;

namespace JallaRio.ServiceClient.Models {
    public class SignEventData {
        public SignEventData() {
        }

        //活动Guid
        public string Guid { get; set; }

        //描述
        public string Description { get; set; }
        public string HowToPlay { get; set; }
        public int FirstPoint { get; set; }
        public int NormalPoint { get; set; }
        public int Exp { get; set; }
        public int CompletionTimesPerDay { get; set; }
        public List<GiftPackage> GiftPackages { get; set; }

        //开始时间
        public DateTime StartTime { get; set; }

        //截至时间
        public DateTime EndTime { get; set; }
    }
}
