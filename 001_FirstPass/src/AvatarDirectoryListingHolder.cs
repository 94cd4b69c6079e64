/*
 * Asset whose content list AvatarLoader reads as the directory's main asset.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarDirectoryListingHolder : ScriptableObject
{
	public List<AvatarDirectoryListing> content;
}
