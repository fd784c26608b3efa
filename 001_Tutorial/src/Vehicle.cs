using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The body of a vehicle or gun element: its crew and passengers in their slots, its turret, its
/// engine and propulsion parts, and its movement over the terrain.
/// </summary>
public class Vehicle : MonoBehaviour, ISimulationObject, INavigableObject, ISimulator
{
	/// <summary>
	/// The vehicle works only with crew aboard.
	/// </summary>
	public bool requiresOccupants;
	public bool occupantsCanShoot;
	/// <summary>
	/// The chance, per roll of a close assault, that the vehicle is set burning.
	/// </summary>
	public float closeAssaultDeathChance;

	private Element element;

	void Awake()
	{
		element = GetComponent<Element>();
	}

	public Element Element
	{
		get { return element; }
	}

	public Element OwningElement
	{
		get { return element; }
	}

	#region Occupants

	public IEnumerable<Element> Occupants
	{
		get { throw new NotImplementedException(); }
	}

	public int NumOccupants
	{
		get { throw new NotImplementedException(); }
	}

	public int NumLivingOccupants
	{
		get { throw new NotImplementedException(); }
	}

	public bool HasOccupants
	{
		get { throw new NotImplementedException(); }
	}

	public bool HasVacancy
	{
		get { throw new NotImplementedException(); }
	}

	public bool CanEmbark(Element occupant)
	{
		throw new NotImplementedException();
	}

	public bool Embark(Element occupant)
	{
		throw new NotImplementedException();
	}

	public void Disembark(Element occupant)
	{
		throw new NotImplementedException();
	}

	public void InitializeScenario()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Turret, parts and terrain

	/// <summary>
	/// The turret's total yaw in degrees.
	/// </summary>
	public float TurretAngle
	{
		get { throw new NotImplementedException(); }
		set { throw new NotImplementedException(); }
	}

	public float PreviousShootTime
	{
		get { throw new NotImplementedException(); }
	}

	public ElementComponent Engine
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Null for a vehicle that cannot move.
	/// </summary>
	public ElementComponent Propulsion
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Puts the vehicle on the ground and tilts it to the slope.
	/// </summary>
	public void OrientOnTerrain()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region ISimulationObject and INavigableObject

	public Vector3 FaceDirection
	{
		get { throw new NotImplementedException(); }
		set { throw new NotImplementedException(); }
	}

	public Vector3 Facing
	{
		get { throw new NotImplementedException(); }
	}

	public float MaxPossibleSpeed
	{
		get { throw new NotImplementedException(); }
	}

	public float MaxNavigationSpeed
	{
		get { throw new NotImplementedException(); }
	}

	public float CurrentSpeed
	{
		get { throw new NotImplementedException(); }
		set { throw new NotImplementedException(); }
	}

	public float AccelerationRate
	{
		get { throw new NotImplementedException(); }
	}

	public float TurnRate
	{
		get { throw new NotImplementedException(); }
	}

	public bool NeedsCarefulAreaHandling
	{
		get { throw new NotImplementedException(); }
	}

	public bool HasLOF
	{
		get { throw new NotImplementedException(); }
	}

	public void Turn(Quaternion turn)
	{
		throw new NotImplementedException();
	}

	public void SetTarget(GameObject target)
	{
		throw new NotImplementedException();
	}

	public void ClearTarget()
	{
		throw new NotImplementedException();
	}

	public void HandlePlaced()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region ISimulator

	public SimulationStep Steps
	{
		get { throw new NotImplementedException(); }
	}

	public void SimulationEarliestUpdate()
	{
		throw new NotImplementedException();
	}

	public void SimulationEarlyUpdate()
	{
		throw new NotImplementedException();
	}

	public void SimulationUpdate()
	{
		throw new NotImplementedException();
	}

	public void SimulationLateUpdate()
	{
		throw new NotImplementedException();
	}

	#endregion
}
