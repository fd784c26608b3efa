// Stand-in for the GameAnalytics service: design events are written to the log.
using UnityEngine;

public static class GA {
	public static GA_API API { get; } = new GA_API();
}

public class GA_API {
	public GA_Design Design { get; } = new GA_Design();
}

public class GA_Design {
	/// <summary>
	/// Unlike the GameAnalytics SDK, which sends events to its servers, these overloads only log.
	/// </summary>
	public void NewEvent(string eventName) { Debug.Log("GA design event " + eventName); }
	public void NewEvent(string eventName, float eventValue) { Debug.Log("GA design event " + eventName + " = " + eventValue); }
	public void NewEvent(string eventName, float eventValue, Vector3 trackPosition) { Debug.Log("GA design event " + eventName + " = " + eventValue + " at " + trackPosition); }
}
