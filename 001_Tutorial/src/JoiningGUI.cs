using UnityEngine;

/// <summary>
/// The Joining page: asks the network for a match on the scenario and options chosen on the
/// Create Game page, and loads the battle once an opponent is found.
/// </summary>
public class JoiningGUI : MonoBehaviour
{
	public static PlayerStyle selectedStyle;
	/// <summary>
	/// -1 means either force.
	/// </summary>
	public static int selectedForce = -1;
	public static PlayerSkillLevel skillLevel;

	void Update()
	{
		throw new System.NotImplementedException();
	}
}
