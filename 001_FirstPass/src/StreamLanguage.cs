/*
 * Loads translations for the current language at start. A coroutine fetches the language's
 * dictionary file through WWW from a platform-specific location. The first line replaces the
 * language name, and each following pair of lines is added as an uppercase key with its value. It
 * then sets the global loaded flag and destroys its own object.
 */
using UnityEngine;

using Ixnonex.NinjaWarrior;
using System;
using System.Collections;
using System.IO;

public class StreamLanguage : MonoBehaviour 
{

    void Start()
    {
        StartCoroutine(StreamDictionary());
    }

    IEnumerator StreamDictionary()
    {
		string path = string.Empty;

		if(Application.platform == RuntimePlatform.WindowsWebPlayer || 
			Application.platform == RuntimePlatform.OSXWebPlayer)
		{
			path = Application.dataPath + "/Resources/Language/";
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			path = "jar:file://" + Application.dataPath + "!/Resources/Language/";
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			path = "file://" + Application.dataPath + "/Resources/Language/";
		}
		else
		{
			path = "file://" + Application.dataPath + "/Resources/Language/";
		}

		// For language "en" the file name is "ENDICTIONARY.BYTES".
		string url = path + Globals.language.language.ToUpper() + "DICTIONARY.BYTES";
        WWW www = new WWW(url);

		yield return www;
        
		MemoryStream ms = new MemoryStream(www.bytes);

        StreamReader streamReader = new StreamReader(ms);

		Globals.language.language = streamReader.ReadLine();

		while (!streamReader.EndOfStream)
        {
            string key = streamReader.ReadLine();
            // Lines alternate key then value; an odd trailing key gets a null value.
            string val = streamReader.ReadLine();
			try
			{
				// Dictionary.Add throws on a duplicate key, so the first value is kept and the
				// repeat is logged.
				Globals.language.translation.Add(key.ToUpper(), val);
			}
			catch(Exception)
			{
				IxnonexDebug.LogError("Multiple language key entry found for "+key.ToUpper());
			}
        }
		IxnonexDebug.Log("LANGUAGE LOADED");

		// Set only after every pair is read; other code can wait on this flag.
		Globals.languageLoaded = true;

        Destroy(gameObject);
    }
}
