namespace BarnStory.ProtoData
{
    /// <summary>
    /// A message with no fields: the heartbeat and the leave-stall request.
    /// </summary>
    public class EmptyTransfer : Transferable
    {
    }
}
