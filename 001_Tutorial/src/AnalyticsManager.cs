/*
 * Eager singleton that passes named design events, optionally with a value and a world position,
 * straight to GA.API.Design.NewEvent.
 */
using UnityEngine;

public class AnalyticsManager {

    /// <summary>
    /// Built by the static initializer, so Instance is never null and needs no lazy creation.
    /// </summary>
    private static AnalyticsManager instance = new AnalyticsManager();

    public static AnalyticsManager Instance {
        get {
            return instance;
        }
    }

    public void TrackEvent(string eventName) {
        GA.API.Design.NewEvent(eventName);
    }

    public void TrackEvent(string eventName, float optionalVal) {
        GA.API.Design.NewEvent(eventName, optionalVal);
    }
    
    public void TrackEvent(string eventName, float optionalVal, Vector3 pos) {
        GA.API.Design.NewEvent(eventName, optionalVal, pos);
    }
}
