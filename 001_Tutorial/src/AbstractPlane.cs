/*
 * Holds a plane as the coefficients of ax + by + cz + d = 0, built from three points. (a, b, c) is
 * the unit normal, taken from the cross product of the two edge vectors from p1. d places p1 on
 * the plane.
 */
using UnityEngine;

public struct AbstractPlane {
    public float a, b, c, d;

    public AbstractPlane (Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // A struct constructor must assign every field before it can call an instance method such
        // as DefineFromPoints.
        a = b = c = d = 0;
        DefineFromPoints(p1, p2, p3);
    }

    public void DefineFromPoints(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Vector3 v1 = new Vector3();
        Vector3 v2 = new Vector3();
        Vector3 normal = new Vector3();

        v1.x = p2.x - p1.x;
        v1.y = p2.y - p1.y;
        v1.z = p2.z - p1.z;
        v2.x = p3.x - p1.x;
        v2.y = p3.y - p1.y;
        v2.z = p3.z - p1.z;
        // Normalizing the edge vectors first changes only the length of their cross product, not
        // its direction, and the normal is normalized again below.
        v1.Normalize();
        v2.Normalize();

        normal.x = v1.y * v2.z - v2.y * v1.z;
        normal.y = v2.x * v1.z - v1.x * v2.z;
        normal.z = v1.x * v2.y - v2.x * v1.y;
        normal.Normalize();

        a = normal.x;
        b = normal.y;
        c = normal.z;
        // Example: p1=(0,0,0), p2=(1,0,0), p3=(0,1,0) gives normal (0,0,1) and d = 0, which is the
        // plane z = 0.
        d = -(a * p1.x + b * p1.y + c * p1.z);
    }
}
