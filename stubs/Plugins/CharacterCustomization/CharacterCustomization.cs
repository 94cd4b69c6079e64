// Stand-in for the Unity "Character Customization" example scripts (CharacterGenerator, CharacterElement, StringHolder): only what the callers use.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterElement { }

public class StringHolder : ScriptableObject
{
	public string[] content;
}

// Holds the chosen character and element per category; it downloads nothing, so a configuration is always complete.
public class CharacterGenerator
{
	int character;
	Dictionary<string, int> elements = new Dictionary<string, int>();

	public float CurrentConfigProgress { get { return 1f; } }

	public void ChangeCharacter(bool next) { character += next ? 1 : -1; }

	public void ChangeElement(string category, bool next)
	{
		int i;
		elements.TryGetValue(category, out i);
		elements[category] = i + (next ? 1 : -1);
	}

	public string GetConfig()
	{
		string config = character.ToString();
		foreach (KeyValuePair<string, int> e in elements) config += "|" + e.Key + ":" + e.Value;
		return config;
	}
}
