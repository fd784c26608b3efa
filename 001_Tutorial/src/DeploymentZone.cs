/*
 * Keeps a shared registry of deployment zones: each zone registers itself in Start and takes its
 * force from forceIndex and its area from its BoxCollider's world bounds. Static queries look
 * zones up by force. Start also samples the border of the bounds and builds a line whose material
 * depends on whether the force is the local player's. Update draws that line during Setup. Once
 * the phase changes, Update destroys the line and the object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scale on X and Z to change the deployment region as defined in the mission editor
/// </summary>
public class DeploymentZone : MonoBehaviour
{
  public int forceIndex;
  /// <summary>
  /// Shared by all instances. Zones are added in Start and removed in OnDisable, so queries see
  /// only zones that have started and are still enabled.
  /// </summary>
  private static IList<DeploymentZone> activeZones = new List<DeploymentZone>();

  private BoxCollider boxCollider;
  private VectorLine vectorLine;
  private Force force;

  /// <summary>
  /// Returns the collider of the first registered zone owned by the local player's force, or null
  /// if no zone matches.
  /// </summary>
  public static BoxCollider GetLocalPlayerDeploymentBounds( )
  {
    BoxCollider playerDZ = null;
    
    foreach ( DeploymentZone dz in activeZones )
    {
      // See if this DZ belongs to a force that is controlled by the local player
      if ( dz.force == BattleGlobals.Instance.LocalPlayer.Force )
      {
        playerDZ = dz.boxCollider;
        break;
      }
    }
    
    return ( playerDZ );
  }

  void OnDisable( )
  {
    // Removes the zone so the static list holds no reference to an object that is being destroyed.
    activeZones.Remove( this );
    Destroy( this.gameObject );
  }

  void Start( ) 
  {
    force = ForceManager.Instance.GetForce( forceIndex );
    boxCollider = GetComponent<BoxCollider>( );
    activeZones.Add( this );

    List<Vector3> vectorLinePoints = new List<Vector3>( );

    float x, z;
    // Spacing, in world units, between sampled border points.
    float distBetweenPoints = 10.0f;
    z = boxCollider.bounds.min.z;
    x = boxCollider.bounds.min.x;
    // Each loop walks one edge of the bounds. The step need not divide the edge length, so the
    // last sample can stop short of the corner; an edge from 0 to 25 gives samples at 0, 10 and
    // 20.
    while ( x <= boxCollider.bounds.max.x )
    {
      // Sets the height from the heightfield, water included, so the border follows the visible
      // surface.
      Vector3 pos = new Vector3( x, BattleGlobals.Instance.Heightfield.GetElevationIncludingWater( x, z ), z );
      vectorLinePoints.Add( pos );
      x += distBetweenPoints;
    }
    // Snaps x onto the edge, because the previous loop ended past max.x.
    x = boxCollider.bounds.max.x;
    while ( z <= boxCollider.bounds.max.z )
    {
      Vector3 pos = new Vector3( x, BattleGlobals.Instance.Heightfield.GetElevationIncludingWater( x, z ), z );
      vectorLinePoints.Add( pos );
      z += distBetweenPoints;
    }
    
    // Snaps z back onto the edge, because the previous loop ended past max.z.
    z = boxCollider.bounds.max.z;
    while ( x >= boxCollider.bounds.min.x )
    {
      Vector3 pos = new Vector3( x, BattleGlobals.Instance.Heightfield.GetElevationIncludingWater( x, z ), z );
      vectorLinePoints.Add( pos );
      x -= distBetweenPoints;
    }
    x = boxCollider.bounds.min.x;
    while ( z >= boxCollider.bounds.min.z )
    {
      Vector3 pos = new Vector3( x, BattleGlobals.Instance.Heightfield.GetElevationIncludingWater( x, z ), z );
      vectorLinePoints.Add( pos );
      z -= distBetweenPoints;
    }

    // Zones of other forces use the red border material and the local player's zone uses the blue
    // one. 12f is the line width.
    if ( force != BattleGlobals.Instance.LocalPlayer.Force )
      vectorLine = new VectorLine("DZRed", vectorLinePoints.ToArray( ), Color.white, BattleGlobals.Instance.deploymentBorderRedMaterial, 12f, LineType.Discrete, Joins.None);
    else 
      vectorLine = new VectorLine("DZBlue", vectorLinePoints.ToArray( ), Color.white, BattleGlobals.Instance.deploymentBorderBlueMaterial, 12f, LineType.Discrete, Joins.None);
  }

  void Update( )
  {
    // Outside Setup the border is no longer needed, so both the line and the zone's object are
    // destroyed.
    if ( BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Setup )
    {
      Vector.DestroyLine( ref vectorLine );
      Destroy( this.gameObject );
    }
    else
    {
      // Keeps the line hidden and undrawn until the camera intro has finished.
      vectorLine.active = BattleGlobals.Instance.CameraController.HasFinishedIntro;

      if ( BattleGlobals.Instance.CameraController.HasFinishedIntro )
        Vector.DrawLine3D( vectorLine );
    }
  }

  /// <summary>
  /// Checks only X and Z, with inclusive edges, against zones of the given force. With bounds 0 to
  /// 100 on X, x = 100 counts as inside. Returns false when the force has no zone.
  /// </summary>
  public static bool IsInDeploymentZone( Force force, Vector3 pos )
  {
    bool isInside = false;

    foreach ( DeploymentZone dz in activeZones )
    {
      // See if this DZ belongs to the given force
      if ( dz.force == force )
      {
        if ( pos.x >= dz.boxCollider.bounds.min.x && pos.x <= dz.boxCollider.bounds.max.x &&
             pos.z >= dz.boxCollider.bounds.min.z && pos.z <= dz.boxCollider.bounds.max.z )
        {
          isInside = true;
          break;
        }
      }
    }

    return ( isInside );
  }
}
