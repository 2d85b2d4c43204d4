namespace BarnStory.ProtoData
{
    /// <summary>
    /// Stall command 1: the guest enters the stall of MasterId (their own when both ids match).
    /// </summary>
    public class EnterStallRequest : Transferable
    {
        public string Platform { get; set; }
        public string AppVersion { get; set; }
        public string Channel { get; set; }
        public string GuestId { get; set; }
        public string GuestName { get; set; }
        public string MasterId { get; set; }
        public ushort CellCount { get; set; }
    }
}
