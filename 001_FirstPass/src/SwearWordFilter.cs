using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Class: SwearWordFilter
/// Description: Singleton. Filters out swear words by compairing it with every word in the SWEARWORD text file. 
/// If a word found in text file is found in given string it replaces it with kittens. 
/// </summary>

public class SwearWordFilter 
{
	//Singleton Parts

	private const string filteredWord = "kittens";
	private static SwearWordFilter instance = null;
	private List<string> swearWordList = new List<string>();
	private char[] splitCharacters = new char[] {' ', '\n'};

    //Constructor opens up text file and adds in all words from the SWEARWORDS txt file into the SwearWordList
    //string.

	private SwearWordFilter()
	{

		TextAsset text = (TextAsset) Resources.Load("Language/SWEARWORDS", typeof(TextAsset));

		// If the asset is missing, the list stays empty and text passes through unchanged.
		if (text != null)
		{
			MemoryStream textMS = new MemoryStream(text.bytes);
			StreamReader textSR = new StreamReader(textMS);
				
			while(!textSR.EndOfStream)
			{
				swearWordList.Add(textSR.ReadLine());
			}
			textSR.Close();
			textMS.Close();
		}
	}

	public static SwearWordFilter Instance
	{
		get
		{
			//if instance does not exist create new instance of object.
			if (instance == null)
			{
				instance = new SwearWordFilter();
			}
			return instance;
		}
	}

	public string FilterString(string textToCheck)
	{
		//Set temp string to text that is being sent into the functions.
		string tempString = textToCheck;

		//Split up string into seperate words via split characters
		string[] words = tempString.Split(splitCharacters);
		
		// Index in tempString where the current word starts.
		int characterCount = 0;

		//Check each seperate word with swear words.
		for(int i = 0; i < words.Length; i++)
		{
			// Only the word is lowercased, so list entries must be lowercase to match. Attached
			// punctuation stops a match.
			if(swearWordList.Contains(words[i].ToLower()))
			{
				//If swear word is found within the tempstring remove the word from the string and replace it with the filtered word.
				tempString = tempString.Remove(characterCount, words[i].Length);
				tempString = tempString.Insert(characterCount, filteredWord);
				// The string now holds the substitute, so the offset advances past it plus one
				// separator. With "a bad b": "bad" at index 2 becomes "kittens", and the offset
				// goes to 10, where "b" now starts.
				characterCount += (filteredWord.Length + 1);
			}
			else
			{
				//look at next word.
				characterCount += (words[i].Length + 1);
			}
		}
	
		//return the filtered string.
		return tempString;
	}
}
