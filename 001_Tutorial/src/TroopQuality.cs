/// <summary>
/// The training of an element's troops. Green and Rookie are one grade under two names.
/// </summary>
public enum TroopQuality
{
	Regular,
	Green,
	Rookie = Green,
	Veteran,
	Elite
}
