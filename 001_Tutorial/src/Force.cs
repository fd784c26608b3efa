/*
 * Holds a force's id, name and sprite name, plus settable index, surrender and local-player
 * preference flags; ToString shows name and id.
 */
using UnityEngine;
using Synapse;

public class Force : MonoBehaviour
{
	public int id;
    public string forceName;
    public string spriteName;

	public bool IsPreferredByLocalPlayer
	{
		get;
		set;
	}
	
	public override string ToString()
	{
		return "Force " + forceName + " (id " + id + ")" ;
	}
	
	public int ForceIndex
	{
		get;
		set;
	}
	
	public bool HasSurrendered
	{
		get;
		set;
	}
}
