using System.Collections;
using MongoDB.Bson;
using UnityEngine;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

/// <summary>
/// The player's friends, as held in Globals.Player.Data.friendList (filled by NWGetFriends after
/// login, kept up to date by the remove and respond replies), the friend requests sent from the
/// menus, and the loading of profile pictures. One picture loads at a time: callers poll
/// ProfilePicLoaded, then ProfilePicExists.
/// </summary>
public class FriendManager
{
	private static readonly FriendManager instance = new FriendManager();
	public static FriendManager Instance { get { return instance; } }

	private bool profilePicLoaded = false;
	private bool profilePicExists = false;

	public void AddFriend(ObjectId friendID)
	{
		new NWAddFriend().Send(friendID);
	}

	public void RemoveFriend(ObjectId friendID)
	{
		new NWRemoveFriend().Send(friendID, GetFriend(friendID).userName);
	}

	public void RespondToRequest(ObjectId friendID, NWRelationshipData.RelationStatus response)
	{
		new NWRespondFriendRequest().Send(friendID, response);
	}

	/// <summary>
	/// NWFindFriend appends its results to Globals.friendSearch, so the last search is cleared
	/// first.
	/// </summary>
	public NWFindFriend SearchFriend(string userName)
	{
		Globals.friendSearch.friendDataList.Clear();
		NWFindFriend findFriend = new NWFindFriend();
		findFriend.Send(new NWFriendData(ObjectId.Empty, userName));
		return findFriend;
	}

	public bool IsFriend(ObjectId playerID)
	{
		NWFriendData friend = GetFriend(playerID);
		return friend != null && friend.status == NWRelationshipData.RelationStatus.FRIENDS;
	}

	public int GetPendingFriendRequestsCount()
	{
		return Globals.Player.Data.friendList.FindAll(friend => friend.status == NWRelationshipData.RelationStatus.PENDING).Count;
	}

	private NWFriendData GetFriend(ObjectId playerID)
	{
		return Globals.Player.Data.friendList.Find(friend => friend._id == playerID);
	}

	/// <summary>
	/// The folder that holds profilePics/, the same one LocalStorage reads and writes.
	/// </summary>
	public string GetPath()
	{
		return LocalStorage.GetPath();
	}

	/// <summary>
	/// Downloads a picture into texture (which may be null), and with save keeps a copy at savePath
	/// under GetPath(). A failed download leaves ProfilePicExists false.
	/// </summary>
	public IEnumerator LoadProfilePic(string url, Texture2D texture, string savePath, bool save = false)
	{
		profilePicLoaded = false;
		profilePicExists = false;

		WWW www = new WWW(url);
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			if (texture != null)
			{
				texture.LoadImage(www.bytes);
			}
			if (save)
			{
				LocalStorage.SaveBinary(savePath, www.bytes);
			}
			profilePicExists = true;
		}
		profilePicLoaded = true;
	}

	public bool ProfilePicLoaded()
	{
		return profilePicLoaded;
	}

	public bool ProfilePicExists()
	{
		return profilePicExists;
	}

	public void SetProfilePicLoaded(bool loaded)
	{
		profilePicLoaded = loaded;
	}

	public void SetProfilePicExists(bool exists)
	{
		profilePicExists = exists;
	}
}
