/// <summary>
/// Holds one artillery radio message with a time and a HasPlayed flag; all three are plain settable
/// properties, and ToString formats them for logs.
/// </summary>
public class RadioSnapshot {

    public enum RadioMessage {
        AmericanArtyAdjust,
        AmericanArtyAdjustOut,
        AmericanArtyCheckFire,
        AmericanArtyRogerCheckFire,
        AmericanArtyEndOfMission,
        AmericanArtyFireForEffect,
        AmericanArtyRogerFireForEffect,
        AmericanArtyRequestReceived,
        AmericanArtyRequest,
        AmericanArtySplash,
        AmericanArtyRogerSplash,
        AmericanArtyShot,
        AmericanArtyRogerShot,
    }
	
	public RadioSnapshot() {
    }
	
    public float Time {
        get;
        set;
    }
    public bool HasPlayed {
        get;
        set;
    }
    public RadioMessage Message {
        get;
        set;
    }

    public override string ToString() {
        return string.Format("[RadioSnapshot: Time={0}, HasPlayed={1}, Message={2}]", 
            Time, HasPlayed, Message);
    }
}
