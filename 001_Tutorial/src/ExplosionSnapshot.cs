/*
 * Plain data for an explosion: time, position, force factor and a played flag; ToString formats
 * all four values into one line.
 */
using UnityEngine;

public class ExplosionSnapshot
{
	public float Time
    {
        get;
        set;
    }

    public float ForceFactor
    {
        get;
        set;
    }

    public bool HasPlayed
    {
        get;
        set;
    }

    public Vector3 Position
    {
        get;
        set;
    }

    public override string ToString()
    {
        return string.Format("[ExplosionSnapshot: Time={0}, ForceFactor={1}, HasPlayed={2}, Position={3}]", Time, ForceFactor, HasPlayed, Position);
    }
}
