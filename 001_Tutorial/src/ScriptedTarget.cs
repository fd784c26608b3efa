/*
 * Holds a plan number and end time for a scripted target.
 */
using UnityEngine;

public class ScriptedTarget : MonoBehaviour
{
	public int planNumber;

	public float endTime;
}
