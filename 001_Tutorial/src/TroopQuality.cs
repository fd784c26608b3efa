/// <summary>
/// The training of an element's troops.
/// </summary>
public enum TroopQuality
{
	Regular,
	Green,
	Veteran,
	Elite
}
