/*
 * A coroutine started in Start wakes every 10 seconds for as long as the component runs and checks
 * whether this instance is the host.
 */
using System.Collections;
using UnityEngine;

public class AsyncGameManager : MonoBehaviour
{
	#region Unity Interface

    // Use this for initialization
    void Start()
	{
		StartCoroutine (RunAsync());
	}

	private IEnumerator RunAsync()
	{
		while (true) {
            yield return new WaitForSeconds(10f);
            if (Globals.Instance.IsHost)
            {
			}
		}
	}
	#endregion
}
