using UnityEngine;

/// <summary>
/// The simulated body of an element (a soldier, a vehicle, a support battery).
/// </summary>
public interface ISimulationObject
{
	Element Element { get; }
	Vector3 FaceDirection { get; set; }
	float MaxPossibleSpeed { get; }
	void SetTarget(GameObject target);
	void ClearTarget();
	void HandlePlaced();
}
