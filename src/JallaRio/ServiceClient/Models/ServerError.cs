/*
 * Defines the integer error codes used in responses, and a name table that is built on first use.
 * Translate, KnownError and PrintErrorTable each build the table if needed, then look up or list
 * it. StallClient reports local send failures and timeouts with NetworkError.
 */
using System.Collections.Generic;
using System.Text;
using UUNI.Utilities;

namespace JallaRio.ServiceClient.Models {
    public class ServerError {
        public const int Unknown = 0;
        /// <summary>
        /// 1 is the success code; OperationResult.Success uses the same value.
        /// </summary>
        public const int None = 1;
        public const int NetworkError = 400;
        public const int ServerNotAvailable = 403;
        public const int RequestTimeout = 408;
        public const int NoPermission = 503;
        public const int InvalidParameter = 10001;
        public const int SecurityMissing = 10002;
        public const int PlayerDataMissing = 10003;
        public const int GenerateSasFailed = 10004;
        public const int InvalidName = 10005;
        public const int ConfigMissing = 10006;
        public const int Disabled = 20001;
        public const int SocialBindingExists = 20002;
        public const int StallNotExists = 30001;
        public const int CellNotEmpty = 30002;
        public const int CellIsEmpty = 30003;
        public const int ItemIsSold = 30004;
        public const int ItemPriceChanged = 30005;
        public const int PlayerOffline = 40001;
        public const int NotSupported = 50001;
        public const int NoMapData = 900001;
        public const int MapDataParseError = 900002;
        public const int SocketDataInvalid = 900003;
        /// <summary>
        /// LoadCache is not in the table, so Translate(2) gives "Unknown" and KnownError(2) gives
        /// false.
        /// </summary>
        public const int LoadCache = 2;

        static Dictionary<int, string> _errorTable;

        /// <summary>
        /// Builds the table only while it is still null, so later calls reuse the same dictionary.
        /// </summary>
        static void CreateErrorTable() {
            if (_errorTable == null) {
                _errorTable = new Dictionary<int, string> {
                    {Unknown, "Unknown"},
                    {None, "None"},
                    {NetworkError, "NetworkError"},
                    {ServerNotAvailable, "ServerNotAvailable"},
                    {RequestTimeout, "RequestTimeout"},
                    {NoPermission, "NoPermission"},
                    {InvalidParameter, "InvalidParameter"},
                    {SecurityMissing, "SecurityMissing"},
                    {PlayerDataMissing, "PlayerDataMissing"},
                    {GenerateSasFailed, "GenerateSasFailed"},
                    {InvalidName, "InvalidName"},
                    {ConfigMissing, "ConfigMissing"},
                    {Disabled, "Disabled"},
                    {SocialBindingExists, "SocialBindingExists"},
                    {StallNotExists, "StallNotExists"},
                    {CellNotEmpty, "CellNotEmpty"},
                    {CellIsEmpty, "CellIsEmpty"},
                    {ItemIsSold, "ItemIsSold"},
                    {ItemPriceChanged, "ItemPriceChanged"},
                    {PlayerOffline, "PlayerOffline"},
                    {NotSupported, "NotSupported"},
                    {NoMapData, "NoMapData"},
                    {MapDataParseError, "MapDataParseError"},
                    {SocketDataInvalid, "SocketDataInvalid"}
                };
            }
        }

        public static string Translate(int errorCode) {
            CreateErrorTable();
            // Missing codes, e.g. 12345, map to "Unknown", the same text as code 0.
            return _errorTable.ContainsKey(errorCode) ? _errorTable[errorCode] : "Unknown";
        }

        public static bool KnownError(int errorCode) {
            CreateErrorTable();
            // True only for the listed codes, e.g. 400 is true and 2 is false.
            return _errorTable.ContainsKey(errorCode);
        }

        public static void PrintErrorTable() {
            CreateErrorTable();

            var sb = new StringBuilder();
            sb.AppendLine("ErrorTable Items");

            foreach (var item in _errorTable) {
                // Each line reads like 400="NetworkError".
                sb.AppendLine(string.Format("{0}=\"{1}\"", item.Key, item.Value));
            }

            Debugger.Debug(sb.ToString());
        }
    }
}
