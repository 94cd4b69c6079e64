/*
 * A test GUI for a character generator. Start waits until AvatarSystemManager has an avatar set,
 * and OnGUI draws arrows that cycle the character and each category. It can save or delete the
 * generator's config in PlayerPrefs, and it shows progress while a change loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixnonex;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;

/// <summary>
/// Exposes functions of AvatarSystemManager for testing
/// </summary>
internal class AvatarMain : MonoBehaviour
{
	private const float fadeLength = 0.6f;
	private const int typeWidth = 80;
	private const int buttonWidth = 20;
	/// <summary>
	/// The PlayerPrefs key under which Save Configuration stores generator.GetConfig().
	/// </summary>
	private const string prefName = "Character Generator Demo Pref";

	private CharacterGenerator generator;

	/// <summary>
	/// Cleared by any change. While it is false, the controls are disabled and the progress box is
	/// shown.
	/// </summary>
	private bool usingLatestConfig;

	private string nonLoopingAnimationToPlay;

	private bool avatarSystemReady = false;
	private bool newCharacterRequested = true;
	private bool avatarCreated = false;
	private Avatar avatar;

	IEnumerator Start()
	{
		// Checks once per frame, because yield return 0 resumes on the next frame.
		while (!AvatarSystemManager.Instance.HasAvatarSet)
		{
			yield return 0;
		}

		avatarSystemReady = true;
	}

	void Update()
	{
	}

	void OnGUI()
	{
		// Nothing is drawn until a generator is assigned.
		if (generator == null)
		{
			return;
		}

		GUI.enabled = usingLatestConfig;
		GUILayout.BeginArea(new Rect(10, 10, 128, 500));

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("<", GUILayout.Width(buttonWidth)))
		{
			ChangeCharacter(false);
		}
		GUILayout.Box("Character", GUILayout.Width(typeWidth));
		if (GUILayout.Button(">", GUILayout.Width(buttonWidth)))
		{
			ChangeCharacter(true);
		}
		GUILayout.EndHorizontal();

		AddCategory("head", "Head", null);
		AddCategory("eyes", "Eyes", null);
		AddCategory("hair", "Hair", null);
		AddCategory("body", "Body", "item_shirt");
		AddCategory("legs", "Legs", "item_pants");
		AddCategory("feet", "Feet", "item_boots");

		if (GUILayout.Button("Save Configuration"))
		{
			PlayerPrefs.SetString(prefName, generator.GetConfig());
		}

		if (GUILayout.Button("Delete Configuration"))
		{
			PlayerPrefs.DeleteKey(prefName);
		}

		GUI.enabled = true;

		if (!usingLatestConfig)
		{
			float progress = generator.CurrentConfigProgress;
			string text = "Loading";
			// A progress of exactly 1 shows "Loading". A progress of 0.456 shows "Downloading
			// 45%", because the cast truncates.
			if (progress != 1f)
			{
				text = "Downloading " + (int)(progress * 100) + "%";
			}
			GUILayout.Box(text);
		}
		GUILayout.EndArea();
	}

	private void AddCategory(string category, string displayName, string anim)
	{
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("<", GUILayout.Width(buttonWidth)))
		{
			ChangeElement(category, false, anim);
		}
		GUILayout.Box(displayName, GUILayout.Width(typeWidth));
		if (GUILayout.Button(">", GUILayout.Width(buttonWidth)))
		{
			ChangeElement(category, true, anim);
		}
		GUILayout.EndHorizontal();
	}

	private void ChangeCharacter(bool next)
	{
		generator.ChangeCharacter(next);
		usingLatestConfig = false;
		// Marks a whole-character change. Element changes only clear usingLatestConfig.
		newCharacterRequested = true;
	}

	private void ChangeElement(string catagory, bool next, string anim)
	{
		generator.ChangeElement(catagory, next);
		usingLatestConfig = false;
	}
}
