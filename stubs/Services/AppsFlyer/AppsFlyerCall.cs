// Stand-in only: one call made to the AppsFlyer stand-in (attribution service replaced by an in-memory record).
using System.Collections.Generic;

/// <summary>
/// The name of an AppsFlyer method the game called and the arguments it passed. Not part of the
/// AppsFlyer SDK.
/// </summary>
public class AppsFlyerCall
{
    internal AppsFlyerCall(string method, params object[] arguments)
    {
        Method = method;
        Arguments = new List<object>(arguments).AsReadOnly();
    }

    public string Method { get; private set; }

    public IList<object> Arguments { get; private set; }
}
