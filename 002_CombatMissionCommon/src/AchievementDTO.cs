using System;

namespace CombatMissionCommon {
    /// <summary>
    /// AchievementDTO contain information about an acievement earned by a player
    /// </summary>
    [Serializable]
    public class AchievementDTO {
        /// <summary>
        /// Both fields are private with no accessors, so they can only travel through binary
        /// serialization, which copies private fields.
        /// </summary>
        private AchievementIdentifier AchievementIdentifierInstance;
        private int QuantityEarned;

        public AchievementDTO() { }

        /// <summary>
        /// AchievementIdentifier identifies a particular achievement
        /// </summary>
        public enum AchievementIdentifier {
            /// <summary>
            /// Values start at 1, so a default of 0 matches no named achievement; Unknown is an
            /// explicit member rather than 0.
            /// </summary>
            KnockedOutArmoredVehicle = 1,
            DamagedArmoredVehicle = 2,
            KnockedOutSoftVehicle = 3,
            DamagedSoftVehicle = 4,
            WoundedInfantry = 5,
            KilledInfantry = 6,
            Won = 7,
            Lost = 8,
            KnockedOutGun = 9,
            DamagedGun = 10,
            Unknown = 11
        }
    }
}
