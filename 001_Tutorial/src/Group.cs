using System;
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

	/// <summary>
	/// Every member, the leader included.
	/// </summary>
	public IEnumerable<Element> Elements
	{
		get { throw new NotImplementedException(); }
	}

	public IEnumerable<SelectableItem> SelectableItems
	{
		get { throw new NotImplementedException(); }
	}

	public int NumMembers
	{
		get { throw new NotImplementedException(); }
	}

	public void AddMember(SelectableItem member)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Called by each member every simulation step.
	/// </summary>
	public void SimulationUpdate()
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Mirrors a member's selection to the other members.
	/// </summary>
	public void HandleMemberSelection(bool isSelected)
	{
		throw new NotImplementedException();
	}
}
