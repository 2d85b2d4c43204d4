// Stand-in for the error codes the game's servers answer with (the values of the game's ServerError).
namespace GameServer
{
    public static class ErrorCodes
    {
        public const int None = 1;
        public const int NoPermission = 503;
        public const int InvalidParameter = 10001;
        public const int PlayerDataMissing = 10003;
        public const int InvalidName = 10005;
        public const int Disabled = 20001;
        public const int SocialBindingExists = 20002;
        public const int StallNotExists = 30001;
        public const int CellNotEmpty = 30002;
        public const int CellIsEmpty = 30003;
        public const int ItemIsSold = 30004;
        public const int ItemPriceChanged = 30005;
    }
}
