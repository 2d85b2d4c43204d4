namespace BarnStory.ProtoData
{
    /// <summary>
    /// Chat push 255: the player is signed out; ResetData also clears the local farm.
    /// </summary>
    public class KickPlayerPackage : Transferable
    {
        public bool ResetData { get; set; }
    }
}
