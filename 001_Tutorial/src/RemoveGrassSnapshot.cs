/*
 * Data holder for a timed circular area, given by a center and radius, with no behavior.
 */
using UnityEngine;

public class RemoveGrassSnapshot {
	public RemoveGrassSnapshot() {
    }
	
    public float Time {
        get;
        set;
    }
    public Vector3 Center {
        get;
        set;
    }
    
    public float Radius {
        get;
        set;
    }
}
