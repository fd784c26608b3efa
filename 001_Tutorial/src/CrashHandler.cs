/*
 * Destroys its own game object on the first frame it updates.
 */
using UnityEngine;

public class CrashHandler : MonoBehaviour
{
	void Update ()
	{
		Destroy(gameObject);
	}
}
