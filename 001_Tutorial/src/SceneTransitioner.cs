using UnityEngine;
using System.Collections;

/// <summary>
/// Loading screen. sceneToLoad must be set before this scene starts.
/// </summary>
public class SceneTransitioner : MonoBehaviour {

	public static string sceneToLoad;

	protected IEnumerator Start()
	{
		UISprite loadProgressSprite = GetComponentInChildren<UISprite>();

		// Start with some progress, since our progress indicator will indicate
		// the progress of loading the next scene. This represents what we have
		// already done.
		float indeterminateProgressAmount = 0.125f;
		loadProgressSprite.fillAmount = indeterminateProgressAmount;

		// Waits a frame so the initial fill is drawn before unloading and collection.
		yield return null;

		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		// Load the level.
		AsyncOperation sceneLoadOperation = Application.LoadLevelAsync(sceneToLoad);

		// Wait for completion.
		while(!sceneLoadOperation.isDone)
		{
			// For now, just advance indeterminately until we're done.
			if (indeterminateProgressAmount > 1.0f)
			{
				indeterminateProgressAmount = 1.0f;
			}
			indeterminateProgressAmount += 0.125f;
			loadProgressSprite.fillAmount = indeterminateProgressAmount;

			yield return new WaitForSeconds(1.0f);
		}
	}
}
