/// <summary>
/// Value record that pairs a player id and a time with a visibility flag, printable through
/// ToString.
/// </summary>
public struct VisibilitySnapshot
{
	
	public int PlayerId {
		get;
		set;
		
	}
	
	public float time {
		get;
		set;
	}
		

	public bool isVisible {
		get;
		set;
	}


	public override string ToString ()
	{
		return string.Format ("[VisibilitySnapshot: PlayerId={0}, time={1}, isVisible={2}]", PlayerId, time, isVisible);
	}
}
