using System;

namespace BarnStory.ProtoData
{
    /// <summary>
    /// One distinct error of the game log: where it ran, when it was first and last seen, and how
    /// many times.
    /// </summary>
    public class LogData
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string Platform { get; set; }
        public string OSVersion { get; set; }
        public string AppVersion { get; set; }
        public DateTime FirstTime { get; set; }
        public DateTime LastTime { get; set; }
        public int Count { get; set; }
    }
}
