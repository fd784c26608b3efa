/*
 * On a receiving machine, moves a networked vehicle or soldier between state messages by dead
 * reckoning. Each state or turret message snaps the object to the received values and estimates
 * linear, angular and turret velocities from the change since the previous message. Update then
 * advances position, facing and turret angle by those velocities each frame, but only while real
 * time is not paused and the element is outside vehicles and buildings. It calls HandlePlaced
 * after any change. Awake removes the component when Globals says not to dead reckon.
 */
using UnityEngine;

/// <summary>
/// Moves network objects through space, using dead reckoning messages.
/// </summary>
public class DeadReckoner : MonoBehaviour
{
    private ISimulationObject simObject;
    private OrientableItem orientableItem;
    private Vehicle vehicle;
    /// <summary>
    /// World units per second on the ground plane; y is world z.
    /// </summary>
    private Vector2 velocity;
    private float angularVelocityDegrees;
    private float turretAngularVelocityDegrees;
    private BehaviorStateSnapshot.BehaviorState behaviorState;
    private Vector2 previousReceivedPosition;
    private float previousReceivedAngleDegrees;
    /// <summary>
    /// Zero means no state message has arrived yet.
    /// </summary>
    private float previousReceivedTime;
    private float previousReceivedTurretAngleDegrees;
    private float previousReceivedTurretAngleTime;

	// Use this for initialization
    void Awake()
    {
        if (!Globals.Instance.ShouldDeadReckon)
        {
            Destroy(this);
        }
    }
	void Start ()
	{
        vehicle = GetComponentInChildren<Vehicle>();
        // Vehicle is tried first, then Soldier; vehicle stays null for soldiers, whose
        // broadcasters send no turret messages, so turret velocity stays zero for them.
        simObject = GetComponentInChildren<Vehicle>();
        if (simObject == null)
        {
            simObject = GetComponentInChildren<Soldier>();
        }
        if (simObject == null)
        {
            Debug.LogError("DeadReckoner is on an object that has no Simulation Object!");
            // Destroy takes effect at the end of the frame, so Update is stopped now.
            enabled = false;
            Destroy(this);
        }
        orientableItem = GetComponentInChildren<OrientableItem>();
	}

    public void ReceiveBehaviorState(BehaviorStateSnapshot.BehaviorState newState)
    {
        simObject.Element.BehaviorState = newState;
    }

    bool isOrientationDirty = false;

    public void ProcessDeadReckonStateMessage(DeadReckonStateMessage stateMsg)
    {
        if (simObject.Element.OccupiedBuilding == null && simObject.Element.OccupiedVehicle == null)
        {
            // Keeps the current height, since the message's y is world z; position is not applied
            // inside a building or vehicle.
            transform.position = new Vector3(stateMsg.position.x, simObject.Element.xform.position.y, stateMsg.position.y);
        }
        if (orientableItem != null)
        {
            orientableItem.Facing = new Vector3(stateMsg.facing.x, 0.0f, stateMsg.facing.y);
        }
        // Example: a move from (10,20) at 5.0 s to (11,20) at 5.33 s gives a velocity of about
        // (3.03,0). DeltaAngle from 350 to 10 degrees gives 20, not -340, so the angular velocity
        // is about 60.6 degrees per second.
        float netAngle = stateMsg.GroundAngleRadians * Mathf.Rad2Deg;
        // A zero stored time means no earlier message, so velocity waits for a second message; a
        // second message in the same frame keeps the velocity it has.
        if (previousReceivedTime > 0.0f && Time.time > previousReceivedTime)
        {
            float timeDelta = Time.time - previousReceivedTime;
            velocity = (stateMsg.position - previousReceivedPosition) / timeDelta;
            angularVelocityDegrees = Mathf.DeltaAngle(previousReceivedAngleDegrees, netAngle) / timeDelta;
        }
        previousReceivedPosition = stateMsg.position;
        previousReceivedAngleDegrees = netAngle;
        previousReceivedTime = Time.time;

        // Marked dirty so Update calls HandlePlaced even when the estimated velocity is zero.
        isOrientationDirty = true;
    }

    public void ProcessTurretAngleMessage(TurretAngleMessage turretAngleMsg)
    {
        vehicle.TurretAngle = turretAngleMsg.CurrentAngle;
        // The same guard as for state messages: there must be an earlier message from an earlier
        // frame.
        if (previousReceivedTurretAngleTime > 0.0f && Time.time > previousReceivedTurretAngleTime)
        {
            float timeDelta = Time.time - previousReceivedTurretAngleTime;
            turretAngularVelocityDegrees = Mathf.DeltaAngle(previousReceivedTurretAngleDegrees, turretAngleMsg.CurrentAngle) / timeDelta;
        }
        previousReceivedTurretAngleDegrees = turretAngleMsg.CurrentAngle;
        previousReceivedTurretAngleTime = Time.time;
    }

    bool Interpolate(float dt)
    {
        bool hasChanged = false;
        // Velocities under 0.01 are ignored, so a still object does not trigger HandlePlaced every
        // frame.
        if (Mathf.Abs(velocity.x) > 0.01f || Mathf.Abs(velocity.y) > 0.01f)
        {
            Vector3 pos = transform.position;
            pos.x += velocity.x * Time.deltaTime;
            pos.z += velocity.y * Time.deltaTime;
            transform.position = pos;
            hasChanged = true;
        }
        if (Mathf.Abs(angularVelocityDegrees) > 0.01f && orientableItem != null)
        {
            // Facing is rotated about world up by minus the angular velocity times frame time.
            Quaternion rot = Quaternion.AngleAxis(-angularVelocityDegrees * Time.deltaTime, Vector3.up);
            orientableItem.Facing = rot * orientableItem.Facing;
            hasChanged = true;
        }
        return hasChanged;
    }

    void Update()
    {
        // While paused nothing advances, and the stored velocities resume afterwards.
        if (!BattleGlobals.Instance.IsRealTimePaused)
        {
            if (simObject.Element.OccupiedVehicle == null && simObject.Element.OccupiedBuilding == null)
            {
                if (Mathf.Abs(turretAngularVelocityDegrees) > 0.01f)
                {
                    vehicle.TurretAngle += turretAngularVelocityDegrees * Time.deltaTime;
                }
                // The estimates persist after messages stop, so the object keeps moving at the
                // last velocity until a new message arrives.
                if (Interpolate(Time.deltaTime))
                {
                    isOrientationDirty = true;
                }
                if (isOrientationDirty)
                {
                    simObject.HandlePlaced();
                    isOrientationDirty = false;
                }
            }
        }
    }
}
