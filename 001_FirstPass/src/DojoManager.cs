/*
 * A single shared instance turns dojo actions into request data keyed by the current player's id,
 * calls Send on a new request object and hands that object back to the caller. It also holds two
 * member lists and a cached dojo. These methods only read the cached values, while
 * personalDojoMemberList starts empty.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using NinjaWarriorClassLib;

public class DojoManager
{
    //MEMBERS
    public List<NWPlayerData> personalDojoMemberList;
    
    public NWDojoData cachedDojo;
    public List<NWPlayerData> cachedDojoMemberList;
    
    //SETUP
    private DojoManager()
    {
        personalDojoMemberList = new List<NWPlayerData>();
        IxnonexDebug.Log("CREATE DOJO MANAGER");
    }
    
    /// <summary>
    /// The private constructor means this field, built once when the class is first used, is the
    /// only instance.
    /// </summary>
    private static readonly DojoManager instance = new DojoManager();
    public static DojoManager Instance
    {
        get
        {
            return instance;
        }
    }

    public NWDojoCreate CreateDojo(string dojoName, string dojoDescription, string iconName)
    {
        NWDojoCreateData data = new NWDojoCreateData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, dojoName, dojoDescription, iconName);
        NWDojoCreate dojoCreate = new NWDojoCreate();
        dojoCreate.Send(data);
        
        // The caller gets back the same object Send was called on.
        return dojoCreate;
    }

    public NWDojoEdit EditDojo(string dojoName, string dojoDescription, string iconName)
    {
        // cachedDojo must be set before this call, because its _id picks the dojo to edit; if it
        // is null, reading _id throws.
        NWDojoEditData data = new NWDojoEditData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, cachedDojo._id, dojoName, dojoDescription, iconName);
        NWDojoEdit dojoEdit = new NWDojoEdit();
        dojoEdit.Send(data);
        
        return dojoEdit;
    }

    public NWDojoFind FindDojo(MongoDB.Bson.ObjectId dojoID)
    {
        NWDojoFindData data = new NWDojoFindData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, dojoID);
        NWDojoFind dojoFind = new NWDojoFind();
        dojoFind.Send(data);

        return dojoFind;
    }

    /// <summary>
    /// Same request type as the id overload, but the dojo is looked up by name.
    /// </summary>
    public NWDojoFind FindDojo(string dojoName)
    {
        NWDojoFindData data = new NWDojoFindData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, dojoName);
        NWDojoFind dojoFind = new NWDojoFind();
        dojoFind.Send(data);

        return dojoFind;
    }

    public NWDojoJoin JoinDojo(MongoDB.Bson.ObjectId dojoID)
    {
        NWDojoJoin dojoJoin = new NWDojoJoin();
        NWDojoJoinData data = new NWDojoJoinData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, dojoID);
        NWDojoJoin dojoJoinCall = new NWDojoJoin();
        dojoJoinCall.Send(data);

        return dojoJoinCall;
    }
    
    public NWDojoLeave LeaveDojo()
    {
        // Leaving reuses the join data type, with the dojo the player is currently in.
        NWDojoJoinData data = new NWDojoJoinData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, Ixnonex.NinjaWarrior.Globals.Player.Data.dojoID);
        NWDojoLeave dojoLeave = new NWDojoLeave();
        dojoLeave.Send(data);

        return dojoLeave;
    }
    
    public NWDojoMemberList MemberList(MongoDB.Bson.ObjectId dojoID)
    {
        // The dojo id is passed in, so the list can be requested for any dojo, not only the
        // player's own.
        NWDojoJoinData data = new NWDojoJoinData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, dojoID);
        NWDojoMemberList dojoMemberList = new NWDojoMemberList();
        dojoMemberList.Send(data);

        return dojoMemberList;
    }
    
    public List<NWPlayerData> GetPersonalDojoMemberList(MongoDB.Bson.ObjectId dojoID)
    {
        // The stored list itself is returned, so changes made by the caller are seen by
        // IsDojoMember.
        return personalDojoMemberList;
    }
    
    public bool IsDojoMember(MongoDB.Bson.ObjectId playerID)
    {
        // A linear scan by _id that returns false when the list is empty.
        foreach(NWPlayerData player in personalDojoMemberList)
        {
            if(player._id == playerID)
            {
                return true;
            }
        }
        
        return false;
    }
    
    public NWPlayerData GetDojoMember(MongoDB.Bson.ObjectId playerID)
    {
        // This searches cachedDojoMemberList, not the personal list. It returns null when there is
        // no match, and the list must be set first.
        foreach(NWPlayerData player in cachedDojoMemberList)
        {
            if(player._id == playerID)
            {
                return player;
            }
        }
        
        return null;
    }
    
    public NWDojoChangeRank ChangeRank(MongoDB.Bson.ObjectId targetAccountID, NWDojoData.DojoRank newRank)
    {
        // The player's own dojoID goes in the request, so rank changes always target their current
        // dojo.
        NWDojoChangeRankData data = new NWDojoChangeRankData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, Ixnonex.NinjaWarrior.Globals.Player.Data.dojoID, targetAccountID, newRank);
        NWDojoChangeRank dojoChangeRank = new NWDojoChangeRank();
        // A leader who hands over leadership is lowered to SENSEI locally. This happens before
        // Send, without waiting for a reply.
        if(newRank == NWDojoData.DojoRank.MASTER && Ixnonex.NinjaWarrior.Globals.Player.Data.dojoRank == NWDojoData.DojoRank.MASTER)
        {
            Ixnonex.NinjaWarrior.Globals.Player.Data.dojoRank = NWDojoData.DojoRank.SENSEI;
        }
        dojoChangeRank.Send(data);

        return dojoChangeRank;
    }
	
    public NWDojoSearch SearchForDojo(string dojoName)
    {
        // Same data as FindDojo(string), but sent through a different request type.
        NWDojoFindData data = new NWDojoFindData(Ixnonex.NinjaWarrior.Globals.Player.Data._id, dojoName);
        NWDojoSearch dojoSearchCall = new NWDojoSearch();
        dojoSearchCall.Send(data);

        return dojoSearchCall;
    }
}
