using UnityEngine;

/// <summary>
/// Used to serialize information about the state of a character item's or element's behavior
/// </summary>
public class BehaviorStateSnapshot
{
    /// <summary>
    /// The current simulation id of the object associated with the snapshot.
    /// </summary>
    public int SimulationObjectId { get; set; }

    /// <summary>
    /// The behavior state of an object
    /// </summary>
    public enum BehaviorState
    {
        /// <summary>
        /// Later members take consecutive values, so inserting or reordering one changes the number
        /// of every state after it.
        /// </summary>
        Idle = 0,
        CrouchIdle,
        ProneIdle,
        Shooting,
        CrouchShooting,
        ProneShooting,
        Moving,
        Burning,
        Dead,
        MovingFast, // When units are set to Assault tactics, this represents their fast movement state which will cause other Idle units to spot and fire at them.
        /// <summary>
        /// BillboardAnimationManager starts in Unknown, so the first state it is given always
        /// counts as a change.
        /// </summary>
        Unknown,
        PronePanic,
        WalkShooting,
        Spotting,
        CloseAssault,
        PassengerIdle,
        PassengerDrive,
        PassengerGunnerIdle,
        PassengerGunnerShooting,
        PassengerDead,
        PassengerDriveDead,
        PassengerGunnerDead,
        GunCrewIdle,
        GunCrewLoading,
        GunCrewShooting,
    }

    /// <summary>
    /// The behavior state of an object
    /// </summary>
    public BehaviorState state;

    /// <summary>
    /// The suppression level (0-1) of an object
    /// </summary>
    public float suppression;

    /// <summary>
    /// (Used for death anims) When a character item was killed
    /// </summary>
    public float time;

    /// <summary>
    /// (Used for death anims) Is the character item or element broken (permanently incapacitated)
    /// </summary>
    public bool isBroken;
}
