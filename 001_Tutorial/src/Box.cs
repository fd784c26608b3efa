/*
 * An axis-aligned box held as min and max corners; PointInBox treats every face as inside, so
 * boundary points count.
 */
using UnityEngine;

public class Box {
    public Vector3 min, max;

    public Box() {
    }

    #region helper functions
    public bool PointInBox(Vector3 point) {
        return ((point.x <= max.x) && (point.x >= min.x) &&
                (point.y <= max.y) && (point.y >= min.y) &&
                (point.z <= max.z) && (point.z >= min.z));
    }

    #endregion helper functions
}
