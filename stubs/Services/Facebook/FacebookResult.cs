// Stand-in for the Facebook SDK for Unity's result objects (sign-in service replaced by a local stand-in).
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// One answer of the local sign-in service: an error text, or a dictionary (kept as its JSON
    /// text in RawResult), or a picture.
    /// </summary>
    internal class FacebookResult : ILoginResult, IGraphResult, IAppRequestResult
    {
        private FacebookResult()
        {
        }

        public string Error { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public Texture2D Texture { get; private set; }

        public static FacebookResult Failure(string error)
        {
            var values = new Dictionary<string, object>()
            {
                { "error", error }
            };
            return new FacebookResult()
            {
                Error = error,
                RawResult = JsonSerializer.Serialize(values)
            };
        }

        public static FacebookResult Success(Dictionary<string, object> values, bool cancelled = false)
        {
            return new FacebookResult()
            {
                Cancelled = cancelled,
                ResultDictionary = values,
                RawResult = JsonSerializer.Serialize(values)
            };
        }

        public static FacebookResult Picture(Texture2D texture)
        {
            return new FacebookResult()
            {
                Texture = texture,
                RawResult = string.Empty
            };
        }
    }
}
