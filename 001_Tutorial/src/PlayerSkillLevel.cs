/// <summary>
/// The skill of opponent a player asks for when matching online.
/// </summary>
public enum PlayerSkillLevel
{
	Anyone
}
