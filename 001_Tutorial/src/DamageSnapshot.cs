/// <summary>
/// Holds params from a time slot for damage of a character, vehicle, artillery item.
/// </summary>
public class DamageSnapshot
{
    public DamageSnapshot()
    {
        // -1 means the effect has not begun yet.
        beginEffectRealTime = -1.0f;
    }
        
    public int effectTypeMask { get; set; }
    public float time { get; set; }
    /// <summary>
    /// Which simulated object to apply the damage to.
    /// </summary>
    public int SimulationObjectId { get; set; }

    /// <summary>
    /// Which sub-component of the vehicle to apply the damage to.
    /// </summary>
    public string componentName { get; set; }
    /// <summary>
    /// Beginning of time the endurance is relevant for, which is the end of 
    /// the previously occurring hit.
    /// </summary>
    public float enduranceRemaining { get; set; }
    public float beginEffectRealTime { get; set; }
}
