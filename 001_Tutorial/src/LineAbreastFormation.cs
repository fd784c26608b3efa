using UnityEngine;

/// <summary>
/// Lines the members up beside the leader, across its facing.
/// </summary>
public class LineAbreastFormation : Formation
{
	/// <summary>
	/// Metres between neighbours in the line.
	/// </summary>
	public float spacing = 4f;

	/// <summary>
	/// Members take places right, left, right... of the leader. While the battle is set up they
	/// are put there; while it is simulated their navigators head for their places.
	/// </summary>
	public override void Arrange()
	{
		Element leader = Group.leader.element;
		Vector3 right = new Vector3(Facing.z, 0f, -Facing.x);
		BattleGlobals.Phase phase = BattleGlobals.Instance.CurrentPhase;
		bool isSimulating = phase == BattleGlobals.Phase.Calculation || phase == BattleGlobals.Phase.Realtime;
		int place = 0;
		foreach (Element member in Group.Elements)
		{
			if (member == leader || member.OccupiedVehicle != null || member.OccupiedBuilding != null)
			{
				continue;
			}
			place++;
			Vector3 slot = leader.xform.position + right * (spacing * ((place + 1) / 2) * (place % 2 == 1 ? 1f : -1f));
			if (isSimulating)
			{
				Navigator navigator = member.GetComponent<Navigator>();
				if (!navigator.HasFormationPosition || Utility.IsWithin2D(navigator.FormationPosition, slot, formationPositionThreshold) == false)
				{
					navigator.FormationPosition = slot;
				}
			}
			else
			{
				member.xform.position = slot;
				member.gameObject.BroadcastMessage("HandleManuallyRepositioned", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
