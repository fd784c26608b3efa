/*
 * On the host of a networked game, sends one vehicle's or soldier's state to the opponent while
 * realtime play runs. Position, facing and any turret angle go out at most every 0.33 seconds, and
 * only while the element is known to the opponent and not inside a building or vehicle.
 * Suppression, broken status and behavior state are sent whenever they change. Each message object
 * is created once with its object id and reused. Awake destroys the component on offline games and
 * non-hosts.
 */
using UnityEngine;

/// <summary>
/// Broadcasts dead reckoning messages for all network recipients.
/// </summary>
/// <remarks>
/// Only operate in realtime mode because:
/// 1. In turn based mode, actions are processed on the other side and don't need to be
/// broadcasted whenever.
/// 2. We want to be able to resync the network from the host, so let the other side
/// give control after a few seconds.
/// </remarks>
public class DeadReckonBroadcaster : MonoBehaviour
{
    /// <summary>
    /// 0.33 seconds gives about three position broadcasts per second.
    /// </summary>
    private const float broadcastPeriod = 0.33f;
    /// <summary>
    /// Its position is a 2D vector whose y carries world z.
    /// </summary>
    private DeadReckonStateMessage stateMsg = new DeadReckonStateMessage();
    private ISimulationObject simObject;
    private OrientableItem orientableItem;
    private float previousBroadcastTime;
    private TurretAngleMessage turretAngleMsg;
    private float previousSuppression;
    private bool previousIsBroken;
    private BehaviorStateSnapshot.BehaviorState previousBehaviorState;
    private Vehicle vehicle;
    private SuppressionMessage suppressionMsg;
    private BehaviorStateMessage behaviorStateMsg;
    
	// Use this for initialization
    void Awake()
    {
        if (Globals.Instance.ConnectionType == CombatMissionCommon.ConnectionType.None || !Globals.Instance.IsHost)
        {
            Destroy(this);
        }
    }
	void Start ()
	{
        // A Vehicle is preferred, with Soldier as the fallback; with neither, the component
        // removes itself and returns.
        simObject = GetComponentInChildren<Vehicle>();
        if (simObject == null)
        {
            simObject = GetComponentInChildren<Soldier>();
        }
        if (simObject == null)
        {
            Debug.LogError("DeadReckonBroadcaster is on an object that has no Simulation Object!");
            Destroy(this);
            return;
        }
        orientableItem = GetComponentInChildren<OrientableItem>();
        // The first position comes from the element's transform; later sends use this object's
        // transform.
        stateMsg.position.x = simObject.Element.xform.position.x;
        stateMsg.position.y = simObject.Element.xform.position.z;
        stateMsg.SimulationObjectId = simObject.Element.SimulationObjectId;
        previousSuppression = simObject.Element.Suppression;
        previousIsBroken = simObject.Element.IsBroken;
        previousBehaviorState = simObject.Element.BehaviorState;
        // Only vehicles get a turret message, and only they send turret angles.
        vehicle = GetComponentInChildren<Vehicle>();
        if (vehicle != null)
        {
            turretAngleMsg = new TurretAngleMessage();
            turretAngleMsg.SimulationObjectId = simObject.Element.SimulationObjectId;
        }
	}

    void Update()
    {
        if (Globals.Instance.IsRealtime)
        {
            SendDeadReckoning();
            // The 0.01 threshold stops small suppression drift from sending every frame; a change
            // in the broken flag alone still sends.
            if (Mathf.Abs(previousSuppression - simObject.Element.Suppression) > 0.01f || previousIsBroken != simObject.Element.IsBroken)
            {
                if (suppressionMsg == null)
                {
                    suppressionMsg = new SuppressionMessage();
                    suppressionMsg.SimulationObjectId = simObject.Element.SimulationObjectId;
                }
                suppressionMsg.Suppression = simObject.Element.Suppression;
                suppressionMsg.IsBroken = simObject.Element.IsBroken;
                NetworkManager.Instance.Network.SendMessage(suppressionMsg);
                previousSuppression = simObject.Element.Suppression;
                previousIsBroken = simObject.Element.IsBroken;
            }
            if (simObject.Element.BehaviorState != previousBehaviorState)
            {
                if (behaviorStateMsg == null)
                {
                    behaviorStateMsg = new BehaviorStateMessage();
                    behaviorStateMsg.SimulationObjectId = simObject.Element.SimulationObjectId;
                }
                behaviorStateMsg.BehaviorState = simObject.Element.BehaviorState;
                NetworkManager.Instance.Network.SendMessage(behaviorStateMsg);
                previousBehaviorState = simObject.Element.BehaviorState;
            }
        }
    }

    void SendDeadReckoning()
    {
        // While this is false nothing is sent and previousBroadcastTime is left alone, so a send
        // happens on the first frame it becomes true if 0.33 seconds have passed.
        if (simObject.Element.IsKnownToPlayer(BattleGlobals.Instance.OpponentPlayer)
            && simObject.Element.OccupiedBuilding == null
            && simObject.Element.OccupiedVehicle == null)
        {
            // previousBroadcastTime starts at zero, so the first send waits until Time.time
            // reaches 0.33.
            float timeDelta = Time.time - previousBroadcastTime;
            if (timeDelta >= broadcastPeriod)
            {
                stateMsg.position.x = transform.position.x;
                stateMsg.position.y = transform.position.z;
                // Without an OrientableItem, facing keeps whatever the message already holds.
                if (orientableItem != null)
                {
                    stateMsg.facing.x = orientableItem.facing.x;
                    stateMsg.facing.y = orientableItem.facing.z;
                }
                NetworkManager.Instance.Network.SendMessage(stateMsg);
                if (vehicle != null)
                {
                    turretAngleMsg.CurrentAngle = vehicle.TurretAngle;
                    NetworkManager.Instance.Network.SendMessage(turretAngleMsg);
                }

                previousBroadcastTime = Time.time;
            }
        }
    }
}
