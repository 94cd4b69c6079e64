// Stand-in for NGUI 2.x Localization and UILocalize: the dictionary is the TextAsset in languages named startingLanguage, of "key = value" lines; a key with no entry answers itself.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Localization : MonoBehaviour
{
	static Localization mInstance;

	public static Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject("_Localization");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<Localization>();
			}
			return mInstance;
		}
	}

	public string startingLanguage = "English";
	public TextAsset[] languages;
	string mLanguage;
	TextAsset[] mFrom;
	Dictionary<string, string> mDictionary;

	// Reads the dictionary again when startingLanguage or languages changed.
	public string Localize(string key)
	{
		if (mLanguage != startingLanguage || mFrom != languages)
		{
			mLanguage = startingLanguage;
			mFrom = languages;
			mDictionary = null;
			if (languages != null)
				foreach (TextAsset a in languages)
					if (a != null && a.name == mLanguage) mDictionary = Read(a.text);
		}
		string val;
		return mDictionary != null && key != null && mDictionary.TryGetValue(key, out val) ? val : key;
	}

	// "key = value" per line; blank lines and lines starting with "//" are skipped; "\n" in a value is a line break.
	static Dictionary<string, string> Read(string text)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		StringReader reader = new StringReader(text);
		string line;
		while ((line = reader.ReadLine()) != null)
		{
			if (line.StartsWith("//")) continue;
			int eq = line.IndexOf('=');
			if (eq < 0) continue;
			dict[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
		}
		return dict;
	}
}

public class UILocalize : MonoBehaviour
{
	public string key;

	void Start() { Localize(); }

	public void Localize()
	{
		UIWidget w = GetComponent<UIWidget>();
		UILabel lbl = w as UILabel;
		UISprite sp = w as UISprite;
		if (string.IsNullOrEmpty(key) && lbl != null) key = lbl.text;
		string val = string.IsNullOrEmpty(key) ? "" : Localization.instance.Localize(key);
		if (lbl != null) lbl.text = val;
		else if (sp != null) sp.spriteName = val;
	}
}
