using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A group of elements under one leader (on the parent object of its members): membership, the
/// leader and its succession, the formation, and selection shared by all members.
/// </summary>
public class Group : MonoBehaviour
{
	/// <summary>
	/// The parts of a member the group and its formation use.
	/// </summary>
	public class Member
	{
		public Element element;
		public OrientableItem orientableItem;
		public SelectableItem selectableItem;
	}

	/// <summary>
	/// Null until the members have joined.
	/// </summary>
	public Member leader;

	/// <summary>
	/// Simulation time of the group's last special-weapon shot.
	/// </summary>
	public float previousSpecialWeaponTime = -float.MaxValue;

	public Formation CurrentFormation { get; set; }

	/// <summary>
	/// The leader's selectable item.
	/// </summary>
	public SelectableItem groupLeader
	{
		get { return leader == null ? null : leader.selectableItem; }
	}

	private List<Member> members = new List<Member>();

	/// <summary>
	/// Every member, the leader included.
	/// </summary>
	public IEnumerable<Element> Elements
	{
		get
		{
			foreach (Member member in members)
			{
				yield return member.element;
			}
		}
	}

	public IEnumerable<SelectableItem> SelectableItems
	{
		get
		{
			foreach (Member member in members)
			{
				yield return member.selectableItem;
			}
		}
	}

	public int NumMembers
	{
		get { return members.Count; }
	}

	/// <summary>
	/// The first member to join leads.
	/// </summary>
	public void AddMember(SelectableItem member)
	{
		Member record = new Member()
		{
			element = member.GetComponent<Element>(),
			orientableItem = member.GetComponent<OrientableItem>(),
			selectableItem = member
		};
		members.Add(record);
		if (leader == null)
		{
			leader = record;
		}
	}

	/// <summary>
	/// Called by each member every simulation step. A fallen leader hands over to the first
	/// member still alive.
	/// </summary>
	public void SimulationUpdate()
	{
		if (leader.element.IsDown)
		{
			Member successor = members.Find(member => !member.element.IsDown);
			if (successor != null)
			{
				Element previous = leader.element;
				AgentBase previousAgent = previous.GetComponent<AgentBase>();
				leader = successor;
				// The new leader carries on with the orders of the fallen one.
				for (Waypoint waypoint = previous.CurrentWaypoint; waypoint != null; waypoint = previous.CurrentWaypoint)
				{
					successor.element.AddWaypoint(waypoint.command, waypoint.xform.position, false, false);
					previous.AdvanceWaypoint();
				}
				AgentBase agent = successor.element.GetComponent<AgentBase>();
				if (agent != null)
				{
					agent.AssumeLeadership(previousAgent);
				}
			}
		}
		if (CurrentFormation != null)
		{
			CurrentFormation.SimulationUpdate();
		}
	}

	/// <summary>
	/// Mirrors a member's selection to the other members.
	/// </summary>
	public void HandleMemberSelection(bool isSelected)
	{
		foreach (Member member in members)
		{
			member.selectableItem.IsSelected = isSelected;
		}
	}
}
