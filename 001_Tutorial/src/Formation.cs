/*
 * Base for group formations. On each Update step, once at least arrangePeriod (1 second) of
 * simulation time has passed, it works out a flat facing for the group and calls the subclass's
 * Arrange. The Group setter must run before the first update, because it seeds previousPos and
 * Facing from the leader.
 */
using UnityEngine;
public abstract class Formation : ISimulator
{
    /// <summary>
    /// Starting at -float.MaxValue makes the first update arrange at once.
    /// </summary>
    float previousArrangeTime = -float.MaxValue;
    Vector3 previousPos;
    protected const float arrangePeriod = 1f;

    public abstract void Arrange();

    private Group group;
    private Waypoint lastFacedWaypoint;

    public static float formationPositionThreshold;

    public Formation()
    {
    }

    public SimulationStep Steps
    {
        get { return SimulationStep.Update; }
    }

    public void SimulationEarlyUpdate()
    {
    }

    public void SimulationLateUpdate()
    {
    }

    public void SimulationEarliestUpdate()
    {
    }

    public Element OwningElement
    {
        get { return this.group.leader.element; }
    }

    public virtual void SimulationUpdate()
    {
        if (BattleGlobals.Instance.SimulationTimeTotal - previousArrangeTime >= arrangePeriod)
        {
            Vector3 facing = new Vector3();
            if (this.Group.leader.element.CurrentWaypoint != null)
            {
                facing = this.group.leader.element.CurrentWaypoint.xform.position - this.group.leader.element.xform.position;
            }
            else
            {
                // With no waypoint, facing follows how the leader moved since the last arrange.
                facing = this.group.leader.element.xform.position - previousPos;
            }
            facing.y = 0.0f;
            // Keeps the old facing when the flat offset is under about 0.32 units; for example, a
            // 0.3-unit step squares to 0.09 and is ignored.
            if (facing.sqrMagnitude > 0.1f)
            {
                this.Facing = facing.normalized;
            }

            this.Arrange();
            previousArrangeTime = BattleGlobals.Instance.SimulationTimeTotal;
            previousPos = this.group.leader.element.xform.position;
        }
    }

    public Vector3 Facing { get; set; }

    public Group Group
    {
        get
        {
            return this.group;
        }
        set
        {
            this.group = value;
            this.previousPos = value.leader.element.xform.position;
            this.Facing = value.leader.orientableItem.Facing;
        }
    }
}
