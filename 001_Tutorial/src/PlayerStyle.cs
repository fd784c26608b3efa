/// <summary>
/// The style of game a player asks for when matching online.
/// </summary>
public enum PlayerStyle
{
	TurnBased,
	Realtime
}
