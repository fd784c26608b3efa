using UnityEngine;

/// <summary>
/// What a Navigator moves: speeds, turning and the facing of the element's body.
/// </summary>
public interface INavigableObject
{
	Element Element { get; }
	Vector3 Facing { get; }
	Vector3 FaceDirection { get; set; }
	float MaxNavigationSpeed { get; }
	float MaxPossibleSpeed { get; }
	float CurrentSpeed { get; set; }
	float AccelerationRate { get; }
	float TurnRate { get; }
	bool NeedsCarefulAreaHandling { get; }
	bool HasLOF { get; }
	void Turn(Quaternion turn);
}
