/// <summary>
/// The colour of a status light in the element info panel.
/// </summary>
public enum DisplayLightStatus
{
	Green,
	Yellow,
	Red
}
