using System;
using System.Collections.Generic;
using NinjaWarriorClassLib.Achievements;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;
using MongoDB.Bson;

/// <summary>
/// Holds the local achievement definitions, the player's progress for each achievement id, and the
/// progress entries waiting to be sent to the server.
/// </summary>
public class AchievementManager
{
    const string cachedAchRefFileName = "achievementRefs.bytes";
    /// <summary>
    /// Tier indexes run from 0 to 2. A claim at tier 2 marks the achievement Complete instead of
    /// advancing it.
    /// </summary>
    const int maxTiers = 3;

    NinjaWarriorClassLib.Achievements.AchievementCollection achievementsRef;    //Keep a copy of the achievement objects and their tiers locally
    public Dictionary<AchievementType, List<Achievement>> achievementsCollection;  //Store them in here by type and are built from the ref list (for faster updating)
    public Dictionary<string, NWSentAchievements> achievementProgress;  //key is achievement reference _id, value is NWSentAchievements obj which contains current progress of the ach
    public Dictionary<string, NWSentAchievements> cachedAchievementProgress;  //This is a copy of achievement progress, which is what is used in GetAchievementProgress so mid-session is now thrown off
    NWSentAchievementsList updatedAchievements; //a list of NWSentAchievements that we'll send back to the server at an interval

    public AchievementManager()
    {
        updatedAchievements = new NWSentAchievementsList();
        updatedAchievements.accountID = Globals.Player.Data._id;
        achievementProgress = new Dictionary<string, NWSentAchievements>();
        cachedAchievementProgress = new Dictionary<string, NWSentAchievements>();

        achievementsRef = LocalStorage.Load<NinjaWarriorClassLib.Achievements.AchievementCollection>(cachedAchRefFileName);
        // With no stored achievements, lastUpdated falls back to MessageManager.beginningOfTime,
        // which GetLastTimeUpdated then returns.
        if (achievementsRef.achievements.Count == 0)
            achievementsRef.lastUpdated = MessageManager.beginningOfTime;
    }

    private static AchievementManager instance = null;
    /// <summary>
    /// Created on first access. The constructor reads Globals.Player.Data._id, so the player must
    /// already be loaded.
    /// </summary>
    public static AchievementManager Instance
    {
        get
        {
            if (instance == null)
                instance = new AchievementManager();
            return instance;
        }
    }

    public DateTime GetLastTimeUpdated()
    {
        return achievementsRef.lastUpdated;
    }

    /// <summary>
    /// Merges server definitions into the local copy by _id: a match is overwritten field by field,
    /// and an unknown id is appended. The file and lastUpdated change only when the reply holds at
    /// least one achievement.
    /// </summary>
    public void UpdateCachedAchievements(NinjaWarriorClassLib.Reply.NWUpdatedAchievements updatedAchievements)
    {
        if (updatedAchievements.updatedAchievements.Count > 0)
        {
            foreach (Achievement ach in updatedAchievements.updatedAchievements)
            {
                bool updated = false;
                foreach (Achievement existingAch in achievementsRef.achievements)
                {
                    if (existingAch._id == ach._id)
                    {
                        updated = true;
                        existingAch.cumulative = ach.cumulative;
                        existingAch.currentCount = ach.currentCount;
                        existingAch.currentTier = ach.currentTier;
                        existingAch.lastUpdated = ach.lastUpdated;
                        existingAch.requirements = ach.requirements;
                        existingAch.tiers = ach.tiers;
                        existingAch.type = ach.type;
                        // Each _id is matched to one entry, so the scan stops at the first hit.
                        break;
                    }
                }

                if (!updated)
                {
                    //add new ach
                    achievementsRef.achievements.Add(ach);
                }
            }

            achievementsRef.lastUpdated = updatedAchievements.repliedAt;
            LocalStorage.Save<NinjaWarriorClassLib.Achievements.AchievementCollection>(cachedAchRefFileName, achievementsRef);
        }

        // Rebuilt even when nothing changed, because OnAchievementAction reads
        // achievementsCollection, which stays null until this first runs.
        PopulateDict();
    }

    /// <summary>
    /// Each type's list keeps the order of achievementsRef.achievements, and that order decides
    /// which match OnAchievementAction tries first.
    /// </summary>
    private void PopulateDict()
    {
        achievementsCollection = new Dictionary<AchievementType, List<Achievement>>();
        foreach (Achievement ach in achievementsRef.achievements)
        {
            if (!achievementsCollection.ContainsKey(ach.type))
                achievementsCollection.Add(ach.type, new List<Achievement>());
            achievementsCollection[ach.type].Add(ach);
        }
    }

    //Call this function at session begin and copy achievementProgress
    public void SetCachedProgress()
    {
        // Dictionary.Add throws on a duplicate key, so the old entries are cleared first.
        cachedAchievementProgress.Clear();
        foreach (string key in achievementProgress.Keys)
        {
            cachedAchievementProgress.Add(key, achievementProgress[key]);
        }
    }

    public void SetCachedProgress(List<NWSentAchievements> achList)
    {
        // A repeated _id in achList makes Add throw.
        cachedAchievementProgress.Clear();
        foreach (NWSentAchievements ach in achList)
        {
            cachedAchievementProgress.Add(ach._id, ach);
        }
    }

    /// <summary>
    /// Linear search. An unknown id returns a new Achievement, not null.
    /// </summary>
    public Achievement GetAchievementRef(string id)
    {
        foreach (Achievement ach in achievementsRef.achievements)
        {
            if (ach._id == id)
                return ach;
        }

        return new Achievement();
    }

    /// <summary>
    /// An id with no progress entry reports PendingClaim, so it never counts as in progress
    /// here.
    /// </summary>
    AchievementStatus GetAchievementStatus(string achKey)
    {
        //checks achievementProgress for the player's status of the achievement
        if (achievementProgress.ContainsKey(achKey))
            return achievementProgress[achKey].status;
        else
            return AchievementStatus.PendingClaim;
    }

    public void OnAchievementAction(AchievementType type, int count)
    {
        OnAchievementAction(type, null, count);
    }

    /// <summary>
    /// Only achievements with no progress yet, or still InProgress, take the count. A type with one
    /// achievement ignores reqs. With several, the first whose requirements all match reqs takes
    /// the count and the rest are skipped.
    /// </summary>
    public void OnAchievementAction(AchievementType type, Dictionary<string, string> reqs, int count)
    {
        if (achievementsCollection.ContainsKey(type))
        {
            List<Achievement> achObjList = achievementsCollection[type];

            //if there is only one ach in the group, it doesn't have restrictions
            if (achObjList.Count == 1)
            {
                if (!achievementProgress.ContainsKey(achObjList[0]._id) || GetAchievementStatus(achObjList[0]._id) == AchievementStatus.InProgress)
                    CheckAchievements(achObjList[0], count);
            }
            if (achObjList.Count > 1)
            {
                foreach (Achievement ach in achObjList)
                {
                    if (!achievementProgress.ContainsKey(ach._id) || GetAchievementStatus(ach._id) == AchievementStatus.InProgress)
                    {
                        int validReqs = 0;

                        //Checks the required restrictions listed in achievement and search for one that matches the archievement action's reqs that were passed in to this function
                        foreach (var key in ach.requirements.Keys)
                        {
                            // Null reqs matches only achievements with no requirements. Keys in
                            // reqs that an achievement doesn't list are ignored.
                            if (reqs != null && reqs.ContainsKey(key) && ach.requirements[key] == reqs[key])
                                validReqs++;
                            else
                                break;
                        }

                        // An achievement with no requirements always matches, so any entries after
                        // it in the list are never reached.
                        if (validReqs == ach.requirements.Count)
                        {
                            CheckAchievements(ach, count);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the progress entry on first use, then compares count with the current tier's
    /// goalAmount. Cumulative adds up counts, and non-cumulative keeps the best single count.
    /// decreasingGoalCount flips the comparison so lower is better.
    /// </summary>
    private void CheckAchievements(Achievement achievement, int count)
    {
        if (!achievementProgress.ContainsKey(achievement._id))
        {
            achievementProgress.Add(achievement._id, new NWSentAchievements());

            //Create a copy of since the Nw obj will be passed to server
            achievementProgress[achievement._id]._id = achievement._id;
            achievementProgress[achievement._id].status = AchievementStatus.InProgress;
            achievementProgress[achievement._id].currentTier = 0;

            // The start value sits above any expected count, so the first count always replaces
            // it.
            if (achievement.decreasingGoalCount)
                achievementProgress[achievement._id].goalCount = 99999999;   //intialize with a large value so new counts are less than it
            else
                achievementProgress[achievement._id].goalCount = 0;   //initialize goalcount to 0
        }

        //Update Progress
        if (achievementProgress[achievement._id].status == AchievementStatus.InProgress)
        {
            //if cumluative, then use achievementProgress's goalCount rathar than count
            if (achievement.cumulative)
            {
                achievementProgress[achievement._id].goalCount += count;
                OnAchievementUpdated(achievementProgress[achievement._id]);

                //if it's met goal, call CheckPromotion
                if ((!achievement.decreasingGoalCount && achievementProgress[achievement._id].goalCount >= achievement.tiers[achievementProgress[achievement._id].currentTier].goalAmount) ||
                   (achievement.decreasingGoalCount && achievementProgress[achievement._id].goalCount <= achievement.tiers[achievementProgress[achievement._id].currentTier].goalAmount))
                {
                    // Progress is clamped to the goal: goal 10 with a total of 12 stores 10.
                    achievementProgress[achievement._id].goalCount = achievement.tiers[achievementProgress[achievement._id].currentTier].goalAmount;

                    achievementProgress[achievement._id].status = AchievementStatus.PendingClaim;
                    OnAchievementUnlocked(achievement);
                }
            }
            else
            {
                //if not cumulative, only take the count if it meets the requirement and it's the highest count when achievemnt is completed
                //or if it beats the max organically and doesn't meet the requirement yet
                if ((!achievement.decreasingGoalCount && count >= achievement.tiers[achievementProgress[achievement._id].currentTier].goalAmount) ||
                   (achievement.decreasingGoalCount && count <= achievement.tiers[achievementProgress[achievement._id].currentTier].goalAmount))
                {
                    achievementProgress[achievement._id].goalCount = achievement.tiers[achievementProgress[achievement._id].currentTier].goalAmount;

                    achievementProgress[achievement._id].status = AchievementStatus.PendingClaim;
                    OnAchievementUpdated(achievementProgress[achievement._id]);
                    OnAchievementUnlocked(achievement);
                }
                else if ((!achievement.decreasingGoalCount && count > achievementProgress[achievement._id].goalCount) ||
                       (achievement.decreasingGoalCount && count < achievementProgress[achievement._id].goalCount))
                {
                    achievementProgress[achievement._id].goalCount = count;
                    OnAchievementUpdated(achievementProgress[achievement._id]);
                }
            }
        }
    }

    /// <summary>
    /// Queued only if not already in the list. Every update still sends an analytics event.
    /// </summary>
    void OnAchievementUpdated(NWSentAchievements achProgress)
    {
        //Add it to the list of updatedAchievements to be sent to the server.
        if (!updatedAchievements.achievementList.Contains(achProgress))
            updatedAchievements.achievementList.Add(achProgress);

        Bark.Event("PLAYER", "ACHIEVEMENT", "OUT", achProgress._id, achProgress.goalCount.ToString());
    }

    void OnAchievementUnlocked(Achievement completedAch)
    {
        IxnonexDebug.Log("Achievement Unlocked!");

        //The player completed an achievement.  Show a popup
        AchievementPopup.instance.ShowAchievement(completedAch);
    }


    /// <summary>
    /// With nothing queued, the returned request is marked replyReceived without sending, so
    /// callers can wait on it the same way.
    /// </summary>
    public NWSavePlayerAchievements PushToServer()
    {
        NWSavePlayerAchievements nwSaveAchievementsObj = new NWSavePlayerAchievements();
        if (updatedAchievements.achievementList.Count > 0)
            nwSaveAchievementsObj.Send(updatedAchievements);
        else
            nwSaveAchievementsObj.replyReceived = true;

        return nwSaveAchievementsObj;
    }

    /// <summary>
    /// Add throws if an id is already tracked, so this must only meet ids missing from
    /// achievementProgress.
    /// </summary>
    public void ReceivedFromServer(NinjaWarriorClassLib.Reply.NWStoredAchievements storedAchList)
    {
        foreach (var storedAch in storedAchList.storedAchievements)
        {
            achievementProgress.Add(storedAch._id, storedAch);
        }
    }

    //Call this at Session Begin
    public void ClearAchievementsToPush()
    {
        updatedAchievements.achievementList.Clear();
    }

    /// <summary>
    /// Reads the session snapshot, not live progress. An unknown id gives a new NWSentAchievements.
    /// </summary>
    public NWSentAchievements GetAchievementProgress(string id)
    {
        if (cachedAchievementProgress.ContainsKey(id))
            return cachedAchievementProgress[id];
        else
            return new NWSentAchievements();
    }

    /// <summary>
    /// Rewards are applied in OnAchievementClaimed, not here.
    /// </summary>
    public NWClaimAchievement ClaimAchievement(string id)
    {
        NWClaimAchievementParams claimParams = new NWClaimAchievementParams();
        claimParams.achievementID = id;

        NWClaimAchievement nwClaimAchievement = new NWClaimAchievement();
        nwClaimAchievement.Send(claimParams);

        return nwClaimAchievement;
    }

    /// <summary>
    /// Reward ids are read from the tier at achProgress.currentTier, so they must be read before
    /// the tier advances below.
    /// </summary>
    public void OnAchievementClaimed(NWClaimedRewardReply claimedRewards)
    {
        NWSentAchievements achProgress = GetAchievementProgress(claimedRewards.achievementID);
        Achievement achRef = GetAchievementRef(claimedRewards.achievementID);

        //If there are rewards, then acquire it to the inventory
        if (claimedRewards.claimedAvatarPart != ObjectId.Empty)
            InventoryManager.Inventory.AcquireItem(ObjectId.Parse(achRef.tiers[achProgress.currentTier].rewardAvatarID), NinjaWarriorClassLib.PurchaseType.Reward, 1, NinjaWarriorClassLib.ItemType.AvatarPart, false, claimedRewards.claimedAvatarPart);
        if (claimedRewards.claimedBoost != ObjectId.Empty)
            InventoryManager.Inventory.AcquireItem(ObjectId.Parse(achRef.tiers[achProgress.currentTier].rewardBoostID), PurchaseType.Reward, 1, ItemType.Boost, false, claimedRewards.claimedBoost);
        if (claimedRewards.claimedCrafting != ObjectId.Empty)
            InventoryManager.Inventory.AcquireItem(ObjectId.Parse(achRef.tiers[achProgress.currentTier].rewardCraftingID), PurchaseType.Reward, 1, ItemType.Crafting, false, claimedRewards.claimedCrafting);

        Globals.Player.UpdateXp((uint)claimedRewards.claimedXP);
        Globals.Player.UpdateCoin(claimedRewards.claimedCoins);
        Globals.Player.UpdateGem(claimedRewards.claimedGems);

        //Advance to the next tier
        if (achProgress.currentTier < maxTiers - 1)
        {
            achProgress.currentTier += 1;
            achProgress.status = AchievementStatus.InProgress;
        }
        else
        {
            achProgress.status = AchievementStatus.Completed;
        }
    }
}
