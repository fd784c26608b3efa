/*
 * Mutable record of a voice event, holding its category, a time and whether it has played.
 */
using System;
public class VoiceSnapshot
{
	public VoiceSnapshot ()
	{
	}

	public enum VoiceSnapshotType : byte
	{
		Move,
		MoveFast,
		Panic,
		Rally,
		Spot,
		Suppression}	
;

	public float Time {
		get;
		set;
	}


	public VoiceSnapshotType Type {
		get;
		set;
	}

	public bool HasPlayed {
		get;
		set;
	}

}
