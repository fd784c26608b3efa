/*
 * Logs an error naming its game object as soon as it starts.
 */
using UnityEngine;

public class ChangeSceneButton : MonoBehaviour
{
	private bool isDown = false;
	
	// Use this for initialization
	void Start ()
    {
		Debug.LogError( "ChangeSceneButton in use on " + gameObject.name );
	}
}
