namespace JallaRio.ServiceClient.Models
{
    public static class ServerErrorExtensions
    {
        /// <summary>
        /// The name of the error code, as ServerError.Translate gives it.
        /// </summary>
        public static string Translate(this int errorCode)
        {
            return ServerError.Translate(errorCode);
        }
    }
}
