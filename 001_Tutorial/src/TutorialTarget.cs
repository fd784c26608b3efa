/*
 * Pulses the object's x and z scale between lowScale and highScale, easing each way for 1.5
 * seconds while y stays 1.
 */
using UnityEngine;

public class TutorialTarget : MonoBehaviour {
	private const float scaleAnimationTime = 1.5f;
	
	public float highScale = 10f;
	public float lowScale = 1f;
	
	private float scale;
	private float desiredScale;
	
	private float scaleVelocity;
	private float scaleTimeRemaining;
	
	/// <summary>
	/// Restarts the pulse from lowScale toward highScale; Tutorial calls this after setting
	/// highScale.
	/// </summary>
	public void Init()
	{
		scale = lowScale;
		desiredScale = highScale;
		scaleTimeRemaining = scaleAnimationTime;
		transform.localScale = new Vector3(scale, 1, scale);
	}
	
	void Start () 
	{
		Init();
	}
	
	void Update () 
	{
		scale = Mathf.SmoothDamp(scale, desiredScale, ref scaleVelocity, scaleTimeRemaining);
		scaleTimeRemaining -= Time.deltaTime;
		
		if(scaleTimeRemaining <= 0)
		{
			if(desiredScale == highScale)
			{
				desiredScale = lowScale;
			}
			else
			{
				desiredScale = highScale;
			}
			
			scaleTimeRemaining = scaleAnimationTime;
		}
		
		transform.localScale = new Vector3(scale, 1, scale);
	}
}
