using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looks up the player-facing text for a key in the strings shipped with the game
/// (Resources/Strings.txt, one "key=text" a line). A key with no text comes back as itself.
/// </summary>
public class LocalizationManager
{
	private static LocalizationManager instance;

	private Dictionary<string, string> strings = new Dictionary<string, string>();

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

	private LocalizationManager()
	{
		TextAsset asset = Resources.Load("Strings") as TextAsset;
		foreach (string line in asset.text.Split('\n'))
		{
			int split = line.IndexOf('=');
			if (split > 0)
			{
				strings[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r');
			}
		}
	}

	public string GetString(string key)
	{
		string text;
		return strings.TryGetValue(key, out text) ? text : key;
	}
}
