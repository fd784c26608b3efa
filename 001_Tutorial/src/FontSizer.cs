/*
 * Logs an error naming its game object on Awake, flagging each place the component is used.
 */
using UnityEngine;

public class FontSizer : MonoBehaviour
{
	public bool applyGlobally;
	
	private void Awake()
	{
		Debug.LogError ("FontSizer in use on " + gameObject.name);
	}
}
