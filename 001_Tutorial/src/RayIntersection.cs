using UnityEngine;

/// <summary>
/// Ray tests that return the distance along the ray, or -1 for no hit. hitPoint is written only on
/// a hit.
/// </summary>
public class RayIntersection
{
    public RayIntersection() {
    }
	
	public static float Intersect(Ray ray, AbstractPlane plane, ref Vector3 hitPoint)
	{
		return Intersect(ray, plane, ref hitPoint, float.MaxValue);
	}
	
	public static float Intersect(Ray ray, AbstractPlane plane, ref Vector3 hitPoint, float rayLength)
	{
		// The plane is a*x+b*y+c*z+d=0. A zero divisor means the ray is parallel to the plane, and
		// a positive one means the ray approaches from behind.
		float divisor = plane.a*ray.direction.x+plane.b*ray.direction.y+plane.c*ray.direction.z;
		
		if(divisor==0){
			return -1;
			
		//backfacing, no hit on back of plane	
		}else if(divisor>0){
			return -1;
		}
		
		float dividend;					
		float bShear = plane.a*ray.origin.x+plane.b*ray.origin.y+plane.c*ray.origin.z;
		dividend = -1*(bShear+plane.d);

		float intersect = dividend/divisor;
		
		//Outside of clipped edge of ray, discard		
		if(intersect<0){
			return -1f;
		}
		
		//Only change hitPoint if in clipping range
		if(intersect<=rayLength){
			
			hitPoint.x = ray.origin.x+ray.direction.x*intersect;
			hitPoint.y = ray.origin.y+ray.direction.y*intersect;
			hitPoint.z = ray.origin.z+ray.direction.z*intersect;
			
			return intersect;
		}
		
		return -1f;
	}
	
	public static float Intersect(Ray ray, Box box, ref Vector3 hitPoint)
	{
		return Intersect(ray, box, ref hitPoint, float.MaxValue);
	}
	
	public static float Intersect(Ray ray, Box box, ref Vector3 hitPoint, float rayLength)
	{
		// Slab method: [tNear,tFar] is narrowed axis by axis to the span of the ray that lies inside
		// the box.
		float tNear = float.MinValue;
		float tFar = float.MaxValue;

		
		//X
		if(ray.direction.x == 0){
			if(ray.origin.x<box.min.x){
				if(ray.origin.x>box.max.x){
					return -1;
				}
			}
		}
		
		// With a zero direction component this divides to infinity, and IEEE rules then keep the
		// slab span open.
		float t0 = (box.min.x - ray.origin.x) / ray.direction.x;
		float t1 = (box.max.x - ray.origin.x) / ray.direction.x;

		if (t0 > t1)
		{
			float temp = t0;
			t0 = t1;
			t1 = temp;
		}

		if (t0 > tNear)
			tNear = t0;

		if (t1 < tFar)
			tFar = t1;

		if (tNear > tFar)
			return -1;
		
		if (tFar < 0)
			return -1;
			
		//Y
		if(ray.direction.y == 0){
			if(ray.origin.y<box.min.y){
				if(ray.origin.y>box.max.y){
					return -1;
				}
			}
		}
		
		t0 = (box.min.y - ray.origin.y) / ray.direction.y;
		t1 = (box.max.y - ray.origin.y) / ray.direction.y;

		if (t0 > t1)
		{
			float temp = t0;
			t0 = t1;
			t1 = temp;
		}

		if (t0 > tNear)
			tNear = t0;

		if (t1 < tFar)
			tFar = t1;

		if (tNear > tFar)
			return -1;
		
		if (tFar < 0)
			return -1;
		
		//Z
		if(ray.direction.z == 0){
			if(ray.origin.z<box.min.z){
				if(ray.origin.z>box.max.z){
					return -1;
				}
			}
		}
		
		t0 = (box.min.z - ray.origin.z) / ray.direction.z;
		t1 = (box.max.z - ray.origin.z) / ray.direction.z;

		if (t0 > t1)
		{
			float temp = t0;
			t0 = t1;
			t1 = temp;
		}

		if (t0 > tNear)
			tNear = t0;

		if (t1 < tFar)
			tFar = t1;

		if (tNear > tFar)
			return -1;
		
		if (tFar < 0)
			return -1;

		// A ray that starts inside the box hits where it leaves it.
		if (tNear < 0)
			tNear = tFar;

		//Only change hitPoint if in clipping range
		if(tNear<=rayLength){
			
			hitPoint.x = ray.origin.x+tNear*ray.direction.x;
			hitPoint.y = ray.origin.y+tNear*ray.direction.y;
			hitPoint.z = ray.origin.z+tNear*ray.direction.z;
			
			return tNear;
		}
		
		return -1;
	}
}
