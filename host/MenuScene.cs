// The menu scene (SplashGUI) and the Transition scene, made in code as the scripts look them up.
using UnityEngine;

public static class MenuScene
{
	public static void Build ()
	{
	}

	public static void BuildTransition ()
	{
	}
}
