/*
 * Looks up translated strings by uppercased key and marks each result so missing or non-ID keys
 * stand out. Loading a language empties the table, stores the name, and adds a StreamLanguage
 * component to a new GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Language
{
	public Dictionary<string, string> translation = new Dictionary<string, string>();  
	public string language;
	
	public string this [string key]
	{
		get 
		{ 
			if (key == null)
                return "FIXME";
			
			key = key.ToUpper();

            // "id_menu" becomes "ID_MENU" and is looked up as is. "MENU" gives "!!" plus its
            // value, or "!!##MENU##" when missing. A bare "ID_" fails the length test and also
            // gets "!!".
            if(key.Length > 3 && key.Substring(0, 3) == "ID_")
                return GetString(key);

			return "!!" + GetString(key);
		}

	}
	
	private string GetString(string key)
	{
		string value;
		if ( translation.TryGetValue(key, out value) )
			return value; 
		
		return "##" + key + "##";
	}
	
	public void LoadLanguageFile(string lang)
	{
        translation.Clear();
        language = lang;
		if(language != null && language != string.Empty)
		{
            GameObject go = new GameObject("LoadLanguageFile");
            go.AddComponent<StreamLanguage>();
		}
	}

	public Language()
	{
		language = Application.systemLanguage.ToString();
	}
}
