// A battle scene (<Scenario>LowQuality), made in code as the scripts look it up.
using UnityEngine;

public static class BattleScene
{
	public static void Build (string scene)
	{
	}
}
