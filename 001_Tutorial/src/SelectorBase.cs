using UnityEngine;

/// <summary>
/// The marker under a selected unit; it spins while Rotate is set.
/// </summary>
public class SelectorBase : MonoBehaviour
{
	/// <summary>
	/// Degrees per second.
	/// </summary>
	public float rotationSpeed = 90f;

	public bool Rotate { get; set; }

	void Update()
	{
		if (Rotate)
		{
			transform.eulerAngles += new Vector3(0f, rotationSpeed * Time.deltaTime, 0f);
		}
	}
}
