// Stand-in for the Vungle SDK's Vungle (ads service replaced by a stand-in that shows nothing).
using System;
using System.Collections.Generic;
using Services;

/// <summary>
/// After init an ad is playable on the next frame. Playing one shows nothing: on the next frame it
/// starts, finishes as a completed view and the next ad is playable again.
/// </summary>
public static class Vungle
{
    private static bool _initialized;

    public static event Action onAdStartedEvent;

    public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

    public static event Action<bool> adPlayableEvent;

    public static event Action<string> onLogEvent;

    public static void init(string androidAppId, string iosAppId, string winAppId)
    {
        _initialized = true;
        NextFrame.Post(() => RaisePlayable(true));
    }

    /// <summary>
    /// Ignored before init, as there is no ad yet.
    /// </summary>
    public static void playAdWithOptions(Dictionary<string, object> options)
    {
        if (!_initialized)
        {
            return;
        }
        NextFrame.Post(() =>
        {
            var started = onAdStartedEvent;
            if (started != null)
            {
                started();
            }
            var finished = onAdFinishedEvent;
            if (finished != null)
            {
                finished(new AdFinishedEventArgs() { IsCompletedView = true });
            }
            RaisePlayable(true);
        });
    }

    private static void RaisePlayable(bool playable)
    {
        var handler = adPlayableEvent;
        if (handler != null)
        {
            handler(playable);
        }
    }
}
