namespace BarnStory.Protobuf
{
    /// <summary>
    /// Result codes of the game's server operations, as OperationResult.ErrorCode carries them.
    /// </summary>
    public enum OperationErrors
    {
        Success = 1,
        /// <summary>
        /// The account is disabled and may not log in (ServerError.Disabled).
        /// </summary>
        ReLogin = 20001
    }
}
