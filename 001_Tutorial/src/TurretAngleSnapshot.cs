/*
 * Records a turret angle at a time for one simulation object.
 */
using UnityEngine;

public struct TurretAngleSnapshot {
  public float angle;
  public float time;
  public ushort SimulationObjectId { get; set; }
}
