/*
 * A Unity asset describing one avatar bundle: its rig, bundle file, material names and whether it
 * is skinned. AvatarLoader reads a list of these to decide which base and piece bundles to
 * download.
 */
using UnityEngine;

[System.Serializable]
public class AvatarDirectoryListing : ScriptableObject
{
	public string partName;
	public string bundleName;
	public string rig;
	public bool skinned;

	public string[] materials;

	public AvatarDirectoryListing(string rig, string name, string bundleName, bool skinned)
	{
		this.rig = rig;
		// Sets the Unity object name inherited from Object; partName is not set by any constructor
		// here.
		this.name = name;
		this.bundleName = bundleName;
		this.skinned = skinned;
	}

	public AvatarDirectoryListing(string rig, string name, string bundleName)
	{
		this.rig = rig;
		this.name = name;
		this.bundleName = bundleName;
		this.skinned = true;
	}

	public AvatarDirectoryListing(string rig, string[] materials, string bundleName)
	{
		this.rig = rig;
		// A material-only listing always gets the object name "materials" and counts as skinned.
		this.name = "materials";
		this.bundleName = bundleName;
		this.skinned = true;
		this.materials = materials;
	}

	/// <summary>
	/// Takes name before rig, the reverse of the first constructor.
	/// </summary>
	public AvatarDirectoryListing(string name, string rig, string bundleName, string[] materials, bool skinned)
	{
		this.rig = rig;
		this.name = name;
		this.bundleName = bundleName;
		this.skinned = skinned;
		this.materials = materials;
	}

	[System.Obsolete]
	public AvatarDirectoryListing()
	{}
}
