/*
 * Plain record of a timed, positioned event, with a played flag.
 */
using UnityEngine;

public class EventSnapshot
{
	
	public enum EventType {TreeCrushed = 1};
	
	public EventType eventType;
	public float eventTime;
	public Vector3 eventPos;
	public bool hasPlayed;
}
