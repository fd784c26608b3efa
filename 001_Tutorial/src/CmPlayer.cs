using System.Collections.Generic;

/// <summary>
/// One side of a game: a person on this device or on the other end of the network, or the
/// computer opponent, with the force it commands and the enemy elements it knows of.
/// </summary>
public class CmPlayer
{
	private HashSet<Element> knownSimulationObjects = new HashSet<Element>();

	public CmPlayer(string nickname)
	{
		Nickname = nickname;
	}

	public int Id { get; set; }
	public string Nickname { get; set; }
	public bool IsAI { get; set; }
	public bool IsConnected { get; set; }
	public bool IsLocal { get; set; }
	public string NativeId { get; set; }
	public Force Force { get; set; }
	public bool WantsSurrender { get; set; }
	public bool HasSurrendered { get; set; }

	public IEnumerable<Element> KnownSimulationObjects
	{
		get { return knownSimulationObjects; }
	}

	public void RegisterKnownSimulationObject(Element element)
	{
		knownSimulationObjects.Add(element);
	}

	public void ClearKnownSimulationObjects()
	{
		knownSimulationObjects.Clear();
	}

	public override string ToString()
	{
		return Nickname + " (" + Id + (IsLocal ? ", local" : "") + (IsAI ? ", AI" : "") + ")";
	}
}
