/*
 * Enums for play style, skill level and connection kind.
 */
namespace CombatMissionCommon {
    public enum Style : short {
        Gamey = 1,
        Grognard = 2
    }

    public enum SkillLevel : short {
        Novice = 1,
        Veteran = 2,
        Elite = 3
    }

    /// <summary>
    /// Unnumbered, so None is 0, the byte default.
    /// </summary>
    public enum ConnectionType : byte {
        None,
        Lan,
        Internet
    }
}
