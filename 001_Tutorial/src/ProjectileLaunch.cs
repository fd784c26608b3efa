/*
 * Plain data holder for one projectile launch; every property is freely settable, with no logic or
 * validation.
 */
using UnityEngine;

public class ProjectileLaunch
{
    public float EndSimulationTime { get; set; }

    public float PreviousZipByTime { get; set; }

    public float LaunchSimulationTime { get; set; }

    public float Speed { get; set; }

    public Vector3 LaunchPosition { get; set; }

    /// <summary>
    /// Stored exactly as assigned; nothing here normalizes it.
    /// </summary>
    public Vector3 Direction { get; set; }

    public byte WeaponId { get; set; }
}
