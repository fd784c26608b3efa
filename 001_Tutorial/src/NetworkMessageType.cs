/// <summary>
/// Identifies a message on the wire. It is sent as the Photon event code, so every value stays
/// below 100; values are fixed so that both sides agree.
/// </summary>
public enum NetworkMessageType : byte
{
	Orders = 1,
	MultiOrders = 2,
	Occupation = 3,
	Pause = 4,
	ReinforcementArrivalMessage = 5,
	ShootMessage = 6,
	SimObjectBehaviorStateSnapshots = 7,
	SimObjectDamageSnapshots = 8,
	SimObjectExplosionSnapshots = 9,
	SimObjectImpactSnapshots = 10,
	SimObjectLaunches = 11,
	SimObjectPositionSnapshots = 12,
	SimObjectRadioSnapshots = 13,
	SimObjectShotSnapshots = 14,
	SimObjectTurretAngleSnapshots = 15,
	SimObjectVisibilitySnapshots = 16,
	SimObjectVoiceSnapshots = 17,
	SimResults = 18,
	Suppression = 19,
	Surrender = 20,
	TargetObject = 21,
	TargetPosition = 22,
	TurnCalculatedMessage = 23,
	TurretAngle = 24,
	VisibilityMessage = 25,
	VoiceMessage = 26,
	DeadReckonState = 27,
	BehaviorState = 28,
	Impact = 29,
	Crater = 30,
	Chat = 31,
	AAR = 32,
	Calculation = 33,
	AllTurnOrders = 34
}
