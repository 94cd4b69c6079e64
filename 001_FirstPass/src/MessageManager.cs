/*
 * Keeps a cache of wall messages in memory, keyed by the wall owner's ObjectId string, saves it to
 * a local file after each change, and builds the network requests that send, fetch and check
 * messages. Fetch and check requests take their lastChecked time from the dateSent of the last
 * cached message on that wall, or from beginningOfTime when none is cached. Replies are fed back
 * through AddNewMessages or SetWallMessages, which update the cache and save it. The new-message
 * counter is only stored here; callers set, read and reset it.
 */
using System;
using System.Collections.Generic;

using static Ixnonex.NinjaWarrior.Globals;

using NinjaWarriorClassLib;

using MongoDB.Bson;

using NinjaWarriorClassLib.Achievements;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

public class MessageManager
{

	/// <summary>
	/// Local file holding the whole boardMessages dictionary; read once in the constructor and
	/// rewritten by SaveWallMessages.
	/// </summary>
	const string cachedMsgFileName = "wallMessages2.bytes";

	//stored in memory.
	public Dictionary<string, NWReceivedWallMessageList> boardMessages;

	private int newMessages;
	/// <summary>
	/// Earliest time IsCheckTimeOver will next answer true; it starts at DateTime.MinValue, so the
	/// first call always passes.
	/// </summary>
	private DateTime nextCheck;
	/// <summary>
	/// Sent as lastChecked whenever a wall has no cached message to date from.
	/// </summary>
	public static DateTime beginningOfTime = DateTime.MinValue.AddDays(1);

	#region Singleton Stuff
	private static MessageManager instance;

	public static MessageManager Instance
	{
        get
        {
            if (instance == null)
            {
                // Created on first access; the constructor reads the saved cache through
                // LocalStorage.
                instance = new MessageManager();
            }
            return instance;
        }
        set { }
    }

	private MessageManager()
	{
		newMessages = 0;
		boardMessages = new Dictionary<string, NWReceivedWallMessageList>();
		// Replaces the empty dictionary made above with what LocalStorage returns for the cache
		// file.
		boardMessages = LocalStorage.Load<Dictionary<string, NWReceivedWallMessageList>>(cachedMsgFileName);
	}
	#endregion

	#region Sending and Receiving

	public NWSendWallMessage SendWallMessage( ObjectId receiverId, ObjectId itemId, string message )
	{
		NWWallMessage newMessage = new NWWallMessage();;
		newMessage.message = message;
		newMessage.receiverID = receiverId;
		newMessage.senderID = Player.Data._id;
		newMessage.giftID = itemId;

		// The receiver's key is created even for the dojo wall, though only non-dojo messages are
		// stored under it below.
		if (!boardMessages.ContainsKey( newMessage.receiverID.ToString() ))
		{
			boardMessages.Add( newMessage.receiverID.ToString(), new NWReceivedWallMessageList() );
		}
		// Messages to a player are copied into the local cache at once, with this player's name as
		// sender; dojo messages are only sent.
		if(receiverId != Player.Data.dojoID)//we don't send a message to the clan
		{
			NWWallMessageReceived recMessage = new NWWallMessageReceived();
			recMessage.message = newMessage;
			recMessage.senderName = Player.Data.name;
			boardMessages[newMessage.receiverID.ToString()].messageList.Add( recMessage );

			SaveWallMessages();
		}
		NWSendWallMessage sendWallMessage = new NWSendWallMessage();
		sendWallMessage.Send( newMessage );
		return sendWallMessage;
	}

	/// <summary>
	/// receives private
	/// </summary>
	public NWReceiveWallMessages ReceivePersonalMessages()
	{
		NWGetWallMessageParams wallParams = new NWGetWallMessageParams();
		wallParams.reqWallID = Player.Data._id;
		wallParams.reqFilter = WallFilter.Personal;

		return ReceiveMesages( wallParams );
	}
	/// <summary>
	/// receives private, friend
	/// </summary>
	public NWReceiveWallMessages ReceiveFriendMessages( ObjectId wallOwnerID )
	{
		NWGetWallMessageParams wallParams = new NWGetWallMessageParams();
		wallParams.reqWallID = wallOwnerID;
		wallParams.reqFilter = WallFilter.Friend;

		return ReceiveMesages( wallParams );
	}
	/// <summary>
	/// receives private, clan
	/// </summary>
	public NWReceiveWallMessages ReceiveClanMessages()
	{
		NWGetWallMessageParams wallParams = new NWGetWallMessageParams();
		wallParams.reqWallID = Player.Data.dojoID;
		wallParams.reqFilter = WallFilter.Dojo;

		return ReceiveMesages( wallParams );
	}

	private void ReceiveAllMessages( ObjectId wallOwnerID )
	{
		NWGetWallMessageParams wallParams = new NWGetWallMessageParams();
		wallParams.reqWallID = wallOwnerID;
		wallParams.reqFilter = WallFilter.Personal;

		NWGetAllWallMessages wallMessage = new NWGetAllWallMessages();
		wallMessage.Send( wallParams );
	}

	
	private NWReceiveWallMessages ReceiveMesages( NWGetWallMessageParams wallParams )
	{
		string wallOwnerID = wallParams.reqWallID.ToString();

		if( boardMessages.ContainsKey( wallOwnerID ) )
		{
			if( boardMessages[wallOwnerID].messageList.Count > 0 )
			{
				// The last list entry is taken as the newest, so a wall whose last cached message
				// was sent at 10:42 gets lastChecked 10:42; this relies on messages being appended
				// at the end, as AddNewMessages and SendWallMessage do.
				wallParams.lastChecked = boardMessages[wallOwnerID].messageList[boardMessages[wallOwnerID].messageList.Count-1].message.dateSent;
			}
			else
			{
				wallParams.lastChecked = beginningOfTime;
			}
		}
		else
		{
			// Unlike CheckMessages, a fetch registers an empty entry for an unseen wall; it is not
			// saved until the next SaveWallMessages.
			boardMessages.Add( wallOwnerID, new NWReceivedWallMessageList() );
			wallParams.lastChecked = beginningOfTime;
		}

		NWReceiveWallMessages receiveWallMessages = new NWReceiveWallMessages();
		receiveWallMessages.Send( wallParams );
		return receiveWallMessages;
	}
	#endregion

	#region Checking and adding
	public bool IsCheckTimeOver()
	{
		// A call at 12:00 returns true and sets nextCheck to 12:05; calls before then return
		// false, and the next window starts from the passing call.
		if( DateTime.Now >= nextCheck )
		{
			nextCheck = DateTime.Now.AddMinutes( 5 );
			return true;
		}
		return false;
	}

	public NWCheckNewWallMessages CheckNewMessages()
	{
		NWGetWallMessageParams wallParams = new NWGetWallMessageParams();
		wallParams.reqFilter = WallFilter.Personal;
		wallParams.reqWallID = Player.Data._id;

		return CheckMessages( wallParams );
	}

	public NWCheckNewWallMessages CheckNewDojoMessages()
	{
		NWGetWallMessageParams wallParams = new NWGetWallMessageParams();
		wallParams.reqFilter = WallFilter.Dojo;
		wallParams.reqWallID = Player.Data.dojoID;

		return CheckMessages( wallParams );
	}

	private NWCheckNewWallMessages CheckMessages( NWGetWallMessageParams wallParams )
	{
		string wallOwnerID = wallParams.reqWallID.ToString();
		
		// Checking never adds a cache entry; an unknown or empty wall is dated from
		// beginningOfTime.
		if( boardMessages.ContainsKey( wallOwnerID ) && boardMessages[wallOwnerID].messageList.Count > 0 )
		{
			wallParams.lastChecked = boardMessages[wallOwnerID].messageList[boardMessages[wallOwnerID].messageList.Count-1].message.dateSent;
		}
		else
		{
			wallParams.lastChecked = beginningOfTime;
		}
		NWCheckNewWallMessages checkWallMessages = new NWCheckNewWallMessages();
		checkWallMessages.Send( wallParams );
		return checkWallMessages;
	}

	public int GetNewMessagesAmount()
	{
		return newMessages;
	}

	public void SetNewMessagesAmount( int amt )
	{
		newMessages = amt;
	}

	public void ResetNewMessages()
	{
		newMessages = 0;
	}

	/// <summary>
	/// this will only get personal , friend, and clan messages, not guild hall messages
	/// </summary>
	public void AddNewMessages( ObjectId accountID, NWReceivedWallMessageList newMessagesList )
	{
		string id = accountID.ToString();
		if ( boardMessages.ContainsKey( id ) )
		{
			// The oldest cached messages are trimmed so the wall holds at most 50 after adding.
			int excess = boardMessages[id].messageList.Count + newMessagesList.messageList.Count - 50;
			if (excess > 0)
			{
				// With 45 cached and 10 new, excess is 5, the 5 oldest go and the wall ends at 50;
				// with 30 cached and 60 new, only 30 can go, so the wall ends holding all 60 new
				// messages.
				boardMessages[id].messageList.RemoveRange(0, Math.Min(excess, boardMessages[id].messageList.Count));
			}
		}
		else
		{
			boardMessages.Add( id, new NWReceivedWallMessageList() );
		}
		
		// Counts one action per call, whatever the batch size, including an empty batch.
		AchievementManager.Instance.OnAchievementAction(AchievementType.MessagesReceived, 1);
		
		// New messages follow the cached ones, keeping the newest last for the lastChecked lookup.
		boardMessages[id].messageList.AddRange( newMessagesList.messageList );

		SaveWallMessages();
	}

	public void SetWallMessages( ObjectId accountID, NWReceivedWallMessageList messages )
	{
		string wallOwnerID = accountID.ToString();

		if( boardMessages.ContainsKey( wallOwnerID ) )
		{
			// The given list replaces the cached one outright, so earlier cached messages are
			// dropped rather than merged.
			boardMessages[wallOwnerID] = messages;
		}
		else
		{
			boardMessages.Add( wallOwnerID, messages );
		}

		SaveWallMessages();
	}

	public void ClearWallMessages( ObjectId accountID )
	{
		if( boardMessages.ContainsKey( accountID.ToString() ) )
		{
			boardMessages[accountID.ToString()].messageList.Clear();
		}
		// Saves even when the wall was never cached.
		SaveWallMessages();
	}

	public void SaveWallMessages()
	{
		// Rewrites the dictionary for every wall on each call.
		LocalStorage.Save<Dictionary<string, NWReceivedWallMessageList>>( cachedMsgFileName, boardMessages );
    }
	#endregion
}
