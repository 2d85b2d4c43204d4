// Stand-in for the AppsFlyer SDK's AppsFlyer (attribution service replaced by an in-memory record).
using System.Collections.Generic;

/// <summary>
/// Sends nothing: each call is kept, in order, in <see cref="Calls"/>.
/// </summary>
public static class AppsFlyer
{
    private static readonly List<AppsFlyerCall> _calls = new List<AppsFlyerCall>();

    /// <summary>
    /// Stand-in only: the calls made so far.
    /// </summary>
    public static IList<AppsFlyerCall> Calls
    {
        get { return _calls.AsReadOnly(); }
    }

    /// <summary>
    /// Stand-in only: forgets the calls made so far.
    /// </summary>
    public static void ClearCalls()
    {
        _calls.Clear();
    }

    public static void init(string devKey)
    {
        _calls.Add(new AppsFlyerCall("init", devKey));
    }

    public static void setIsDebug(bool shouldEnable)
    {
        _calls.Add(new AppsFlyerCall("setIsDebug", shouldEnable));
    }

    public static void setIsSandbox(bool isSandbox)
    {
        _calls.Add(new AppsFlyerCall("setIsSandbox", isSandbox));
    }

    public static void setAppID(string appleAppId)
    {
        _calls.Add(new AppsFlyerCall("setAppID", appleAppId));
    }

    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
    {
        _calls.Add(new AppsFlyerCall("loadConversionData", callbackObject, callbackMethod, callbackFailedMethod));
    }

    public static void createValidateInAppListener(string callbackObject, string callbackMethod, string callbackFailedMethod)
    {
        _calls.Add(new AppsFlyerCall("createValidateInAppListener", callbackObject, callbackMethod, callbackFailedMethod));
    }

    public static void setGCMProjectNumber(string projectNumber)
    {
        _calls.Add(new AppsFlyerCall("setGCMProjectNumber", projectNumber));
    }

    public static void setCustomerUserID(string customerUserId)
    {
        _calls.Add(new AppsFlyerCall("setCustomerUserID", customerUserId));
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var values = eventValues == null ? null : new Dictionary<string, string>(eventValues);
        _calls.Add(new AppsFlyerCall("trackRichEvent", eventName, values));
    }
}
