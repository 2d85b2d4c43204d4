// Stand-in for the answer envelope of the game's HTTP servers: ApiResponse with ErrorCode and the
// encrypted JSON data.
using JallaRio.ServiceClient.Models;
using Newtonsoft.Json;
using UUNI.Utilities;

namespace GameServer
{
    public static class ApiResults
    {
        /// <summary>
        /// ErrorCode 1 with Data = Encrypt(JSON of data); no data gives an empty object.
        /// </summary>
        public static ApiResponse Ok(object data = null)
        {
            string json = data == null ? "{}" : JsonConvert.SerializeObject(data);
            return new ApiResponse { ErrorCode = ErrorCodes.None, Data = Cryptography.Encrypt(json) };
        }

        /// <summary>
        /// A failure; Data is the encrypted reason, which the game may decrypt and log.
        /// </summary>
        public static ApiResponse Fail(int errorCode, string reason)
        {
            return new ApiResponse { ErrorCode = errorCode, Data = Cryptography.Encrypt(reason ?? string.Empty) };
        }
    }
}
