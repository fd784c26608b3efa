/// <summary>
/// Looks up the player-facing text for a key in the strings shipped with the game. A key with no
/// text comes back as itself.
/// </summary>
public class LocalizationManager
{
	private static LocalizationManager instance;

	public static LocalizationManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new LocalizationManager();
			}
			return instance;
		}
	}

	public string GetString(string key)
	{
		throw new System.NotImplementedException();
	}
}
