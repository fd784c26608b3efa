/*
 * AI driver for an armored vehicle element, run by the battle simulator in its early-update and
 * update steps. Initialization needs an active GameObject, so it is deferred through a pending
 * flag that OnEnable retries, and OnDisable unregisters the agent. Before each behavior step the
 * agent unloads every occupant once when a spotted element comes within 100 units. It stands and
 * fights when a nearby element carries a munition with a high armor threat, and it throttles small
 * stationary turns.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Spotter))]
[RequireComponent(typeof(Vehicle))]
public class ArmorAgent : AgentBase, ISimulator
{
	#region Member Vars

	/// <summary>
	/// Compared against sqrMagnitude, so 10000 is 100 units squared and no square root is taken per
	/// spotted element.
	/// </summary>
	private const float disembarkContactDistanceSqr = 10000f;
    private Vehicle vehicle;
    private bool hasDisembarked;
    /// <summary>
    /// Time.time of the last applied stationary facing change, feeding the 30 second rule in
    /// UpdateFacing.
    /// </summary>
    private float previousStationaryFacingTime;

    /// <summary>
    /// When true, the close-contact disembark check also runs while the agent follows a script.
    /// </summary>
    public bool alwaysDisembarkOnCloseContact;

    #endregion

    #region Unity Interface

    private void Awake()
    {
        BaseAwake();
    }

    private void Start()
    {
        BaseStart();
    }

    private void OnEnable()
    {
        if (isInitializePending)
        {
            Initialize();
        }
    }

    private void OnDisable()
    {
        BattleGlobals.Instance.UnregisterSimulator(this);
    }

    #endregion

    #region Public Interface

    public override void Initialize()
    {
        // An inactive object cannot initialize now, so the pending flag makes OnEnable try again.
        if (gameObject.activeInHierarchy && !isInitialized)
        {
            base.Initialize();

            // CanMove and the disembark logic both rely on this cached Vehicle.
            vehicle = element.GetComponent<Vehicle>();
        }
        else
        {
            isInitializePending = true;
        }
    }

    public void SetTestMode()
    {
        enabled = false;
    }

    protected override bool ShouldStandAndFight(Element e)
    {
        bool retVal = false;
        // Only vehicle agents stand and fight. Example: an element 150 units away with a munition
        // of nominalMaxRange 80 passes, since 150 <= 180 and 150 < 160, if that munition's armor
        // threat exceeds 0.11.
        if(element.classification == Element.Classification.Vehicle)
        {
            float dist = (e.xform.position - xform.position).magnitude;
            if (dist <= 180f)
            {
                foreach (Munition m in e.AllMunitions)
                {
                    if (m.armorThreatLevel > 0.11f && dist < m.weapon.nominalMaxRange * 2f)
                    {
                        retVal = true;
                        break;
                    }
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// An element without an engine cannot move.
    /// </summary>
    protected override bool CanMove { get { return vehicle.Engine != null; } }

    #endregion

    #region ISimulator Interface

    public SimulationStep Steps
    {
        get
        {
            // Both flags are set, so the agent takes part in the early-update and the update
            // steps.
            return SimulationStep.EarlyUpdate | SimulationStep.Update;
        }
    }

    protected override void UpdateFacing()
    {
        // Vector3.zero means no request; clearing the request afterwards makes each one be judged
        // once.
        if(newDesiredStationaryFacing != Vector3.zero)
        {
            // Yaws come from the x/z components; DeltaAngle wraps the difference, so 175 and -175
            // degrees differ by 10 and do not trigger a turn.
            float currentYaw = Mathf.Atan2(simObject.FaceDirection.z, simObject.FaceDirection.x) * Mathf.Rad2Deg;
            float yaw = Mathf.Atan2(newDesiredStationaryFacing.z, newDesiredStationaryFacing.x) * Mathf.Rad2Deg;

            // Re-face after 30 seconds since the last change, or when the requested yaw differs
            // from the current one by more than 10 degrees either way.
            if(Time.time - previousStationaryFacingTime > 30f ||
               Mathf.Abs(Mathf.DeltaAngle(currentYaw, yaw)) > 10f)
            {
                simObject.FaceDirection = newDesiredStationaryFacing;
                previousStationaryFacingTime = Time.time;
            }

            newDesiredStationaryFacing = Vector3.zero;
        }
    }

    public void SimulationUpdate()
    {
        BaseSimulationUpdate();
    }

    public void SimulationLateUpdate(){}

    public void SimulationEarliestUpdate(){}

    public Element OwningElement
    {
        get
        {
            return this.element;
        }
    }
    public void SimulationEarlyUpdate()
    {
        BaseSimulationEarlyUpdate();
    }

    protected override bool OnPreBehavior()
    {
        // Disembarking happens at most once, since hasDisembarked is only ever set to true.
        if (!hasDisembarked) {
            if (!isFollowingScript || alwaysDisembarkOnCloseContact)
            {
                // Vehicles that require occupants keep them aboard.
                if (spotter.HasContact && !vehicle.requiresOccupants)
                {
                    foreach (Element other in spotter.SpottedElements)
                    {
                        if ((other.xform.position - xform.position).sqrMagnitude < disembarkContactDistanceSqr)
                        {
                            Disembark();
                            hasDisembarked = true;
                            break;
                        }
                    }
                }
            }
        }

        // Returns true whether or not a disembark happened.
        return true;
    }

	protected override void Disembark()
	{
		if(vehicle.HasOccupants)
		{
			// Looping over a copy keeps the enumeration valid if vehicle.Disembark alters
			// Occupants.
			foreach(var occupant in new List<Element>(vehicle.Occupants))
			{
				vehicle.Disembark(occupant);
			}
		}
    }

    #endregion

}
