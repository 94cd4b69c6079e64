/*
 * Clicking sends a find-friend request carrying a friend record whose user name is "new".
 */
using UnityEngine;

using NinjaWarriorClassLib;

public class BuyItemTest : MonoBehaviour { 
	
	void OnClick() {
		NWFriendData friend = new NWFriendData();
		friend.userName = "new";
		
		NWFindFriend buyItemRequest = new NWFindFriend();
		buyItemRequest.Send(friend);
	}
}
