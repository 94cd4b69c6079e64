/*
 * Keeps the player's stage times in one lazily created shared instance. There are two tables: a
 * personal table that is loaded from and saved to local storage, and a working cache that holds
 * either server results or the personal entries. AddCourseTime records a finished run: it uploads
 * a compressed replay when the run beats the personal best, sends the time to the server and
 * reports achievement progress. The star, time, completion and unlock queries read the working
 * cache, so SetCacheList or SetPersonalAsCache decides which source they reflect. Unlock and
 * progress checks look at the preceding stage, which for a theme's first stage is the previous
 * theme's last stage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Ixnonex.NinjaWarrior;

using MongoDB.Bson;

using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Sent;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Achievements;

public class LeaderboardManager
{
    /// <summary>
    /// The constructor loads from this file name and SaveCachedLeaderboard saves to it, so renaming
    /// it leaves earlier saved times unread.
    /// </summary>
    private const string cachedFileName = "stageLeaderboardEntries2.bytes";

    /// <summary>
    /// Builds the instance on first read. Assigning null makes the next read build a fresh one,
    /// which reloads personal times from storage.
    /// </summary>
    public static LeaderboardManager Leaderboard
    {
        get
        {
            if (leaderboard == null)
            {
                leaderboard = new LeaderboardManager();
            }
            return leaderboard;
        }
        set { leaderboard = value; }
    }

    private static LeaderboardManager leaderboard;

    public List<NWLeaderboardDisplayData> leaderboardEntries;
    public Dictionary<string, NWLeaderboardDisplayData> personalLeaderBoard; //cache of personal player data, saved and loaded from local storage
    /// <summary>
    /// SetPersonalAsCache also refills this from personalLeaderBoard, and both tables then hold the
    /// same entry objects.
    /// </summary>
    public Dictionary<string, NWLeaderboardDisplayData> cachedLeaderBoard; //cache of leaderboard entries pulled from the server for the current player

    public List<NWNinjaPointLeaderBoardEntry> cachedNinjaPointEntries;

    public LeaderboardManager()
    {
        leaderboardEntries = new List<NWLeaderboardDisplayData>();
        cachedLeaderBoard = new Dictionary<string, NWLeaderboardDisplayData>();

        // The cache starts empty and stays so until SetCacheList or SetPersonalAsCache fills it.
        personalLeaderBoard = LocalStorage.Load<Dictionary<string, NWLeaderboardDisplayData>>(cachedFileName);
    }

    /// <summary>
    /// Course times are ticks, as GetThemeTimeInSeconds converts them with TimeSpan.FromTicks. A
    /// run is a personal best only when strictly faster than the stored time. An unrecorded level
    /// reads as Int64.MaxValue, so its first run always qualifies. The personal table gains an
    /// entry only for an unseen level; an existing entry's time is not changed here. The returned
    /// sender lets the caller follow the request.
    /// </summary>
    public NWAddLeaderboardEntry AddCourseTime(NWRefLevelData levelData, Int64 courseTime)
    {
        //upload repaly if personal best
        if (GetPersonalLevelTime(levelData.levelID) > courseTime)
        {
            byte[] replayBytes = GhostManager.Instance.CompressLatest();

            // Replays of 30000 bytes or more are not uploaded.
            if (replayBytes.Length < 30000)
            {
                // The storage key is the player id text directly followed by the level id text,
                // with no separator.
                StringBuilder sb = new StringBuilder();
                sb.Append(Globals.Player.Data._id.ToString());
                sb.Append(levelData.levelID);

                GetS3URL.CreateWrite(Globals.BUCKET_REPLAYS, sb.ToString(), GhostManager.Instance.CompressLatest());
            }
        }

        NWAddLeaderboardEntry addEntryDL = new NWAddLeaderboardEntry();

        string levelID = levelData.levelID.ToString();

        if (!personalLeaderBoard.ContainsKey(levelID))
        {
            NWLeaderboardDisplayData newLeaderBoardEntry = new NWLeaderboardDisplayData();

            newLeaderBoardEntry.leaderboardData = new NWLeaderboardEntryData();
            newLeaderBoardEntry.leaderboardData.challengeID = levelData.levelID;
            newLeaderBoardEntry.leaderboardData.courseTime = courseTime;
            newLeaderBoardEntry.leaderboardData.accountID = Globals.Player.Data._id;
            newLeaderBoardEntry.leaderboardData.avatarSkinColor = Globals.Player.Data.skinColor;
            newLeaderBoardEntry.leaderboardData.isFemale = Globals.Player.Data.isFemale;
            newLeaderBoardEntry.leaderboardData.themeIndex = Globals.currentThemeIndex;

            // Each equipped item adds one part in order. An item that cannot be resolved is
            // recorded with ObjectId.Empty, so the count still matches the equipped list.
            for (int i = 0; i < Globals.Player.Data.equippedAvatarItems.Count; i++)
            {
                var avatarPart = InventoryManager.AvatarParts.GetInvPart(Globals.Player.Data.equippedAvatarItems[i]);
                IxnonexDebug.Log(Globals.Player.Data.equippedAvatarItems[i].ToString());
                NWEquippedAvatarPart equippedAvatarPart = new NWEquippedAvatarPart();
                if (avatarPart != null)
                {
                    equippedAvatarPart = new NWEquippedAvatarPart();
                    equippedAvatarPart.partRefId = InventoryManager.Inventory.GetAvatarPart(avatarPart.refID)._id;
                    equippedAvatarPart.partLevel = avatarPart.levelOrCount;
                }
                else
                {
                    equippedAvatarPart.partRefId = ObjectId.Empty;
                }
                newLeaderBoardEntry.leaderboardData.equippedParts.Add(equippedAvatarPart);
            }

            personalLeaderBoard.Add(levelID, newLeaderBoardEntry);
            // Runs after the Add so the new level is counted. The value is distinct levels in the
            // personal table plus found loot entries.
            AchievementManager.Instance.OnAchievementAction(AchievementType.LevelsCompleted, personalLeaderBoard.Count + LootManager.Instance.LootFound.data.Count);
            addEntryDL.Send(Globals.Player.Data._id, levelData, courseTime);
        }
        else
        {
           
            addEntryDL.Send(Globals.Player.Data._id, levelData, courseTime);
        }

        // The guard keeps currentThemeIndex from indexing past the theme list. The stars and
        // seconds reported come from cachedLeaderBoard, not the personal table, so they reflect
        // whatever the cache holds at this point.
        if (Globals.GetCurrentThemeRefs().Count > Globals.currentThemeIndex)
        {
            Dictionary<string, string> themeNameDict = new Dictionary<string, string>();
            themeNameDict.Add("theme", Globals.GetCurrentThemeRefs()[Globals.currentThemeIndex].name);

            AchievementManager.Instance.OnAchievementAction(AchievementType.StarsObtained, themeNameDict, GetThemeStars(Globals.currentThemeIndex));
            AchievementManager.Instance.OnAchievementAction(AchievementType.LevelTimeCompleted, themeNameDict, GetThemeTimeInSeconds(Globals.currentThemeIndex));
        }

        return addEntryDL;
    }

    /// <summary>
    /// Only sends the request; SetCacheList is what turns a list of entries into cache contents.
    /// </summary>
    public NWGetPlayerLeaderBoardEntries PullPlayerLeaderboardEntries()
    {
        NWGetPlayerLeaderBoardEntries getPlayerLeaderboardDL = new NWGetPlayerLeaderBoardEntries();

        getPlayerLeaderboardDL.Send();

        return getPlayerLeaderboardDL;
    }

    /// <summary>
    /// Int64.MaxValue stands for "no recorded time", so any real time compares as faster.
    /// </summary>
    public Int64 GetPersonalLevelTime(ObjectId levelID)
    {
        if (personalLeaderBoard.ContainsKey(levelID.ToString()))
        {
            return personalLeaderBoard[levelID.ToString()].leaderboardData.courseTime;
        }

        return Int64.MaxValue;
    }

    /// <summary>
    /// Replaces the whole cache, keying each entry by its challengeID text and copying courseRank
    /// into rank. Two entries with the same challengeID make Dictionary.Add throw.
    /// </summary>
    public void SetCacheList(NWLeaderboardEntryDataList leaderboardList)
    {
        cachedLeaderBoard.Clear();

        for (int i = 0; i < leaderboardList.leaderboardEntries.Count; i++)
        {
            NWLeaderboardDisplayData newEntry = new NWLeaderboardDisplayData();

            newEntry.leaderboardData = leaderboardList.leaderboardEntries[i];
            newEntry.rank = leaderboardList.leaderboardEntries[i].courseRank;
            cachedLeaderBoard.Add(leaderboardList.leaderboardEntries[i].challengeID.ToString(), newEntry);
        }
    }

    /// <summary>
    /// Copies references, so edits through either table change the same entry.
    /// </summary>
    public void SetPersonalAsCache()
    {
        cachedLeaderBoard.Clear();

        foreach (string entry in personalLeaderBoard.Keys)
        {
            cachedLeaderBoard.Add(entry, personalLeaderBoard[entry]);
        }
    }

    /// <summary>
    /// Only the personal table is written; the cache is never persisted.
    /// </summary>
    public void SaveCachedLeaderboard()
    {
        LocalStorage.Save(cachedFileName, personalLeaderBoard);
        IxnonexDebug.Log("Cached leaderboard entries saved!");
    }

    public void UpdateNinjaPoints(long ninjaPoints)
    {
    }

    /// <summary>
    /// Packs account, count and request type into one payload, sends it and returns the sender.
    /// </summary>
    public NWGetNinjaPointLeaderBoardEntries GetNinjaPointRankings(NWGetNinjaPointEntryData.NinjaLeaderBoardRequest rankType, int entriesToDisplay, ObjectId id)
    {
        NWGetNinjaPointEntryData ninjaLbEntryData = new NWGetNinjaPointEntryData();
        ninjaLbEntryData.accountID = id;
        ninjaLbEntryData.displayCount = entriesToDisplay;
        ninjaLbEntryData.requestType = rankType;

        NWGetNinjaPointLeaderBoardEntries ninjaLbEntries = new NWGetNinjaPointLeaderBoardEntries();

        ninjaLbEntries.Send(ninjaLbEntryData);

        return ninjaLbEntries;
    }

    /// <summary>
    /// The request always carries the current player's account id, whatever challenge is asked for.
    /// </summary>
    public NWGetLeaderboardEntries FindRank(RankType rank, ObjectId challengeID, int count)
    {
        NWGetLeaderboardEntries getLeaderboardEntries = new NWGetLeaderboardEntries();
        getLeaderboardEntries.Send(Globals.Player.Data._id, challengeID, count, rank);

        return getLeaderboardEntries;
    }

    public void SetLevelTime(ObjectId lvlID, Int64 timeTicks, int rank)
    {
        string levelID = lvlID.ToString();

        // A new entry starts with Int64.MaxValue as its course time, meaning no recorded time, so
        // any confirmed time passes the check that follows.
        if (!personalLeaderBoard.ContainsKey(levelID))
        {
            NWLeaderboardDisplayData newLeaderBoardEntry = new NWLeaderboardDisplayData();
            newLeaderBoardEntry.rank = rank;
            newLeaderBoardEntry.leaderboardData = new NWLeaderboardEntryData();
            newLeaderBoardEntry.leaderboardData.courseTime = Int64.MaxValue;
            personalLeaderBoard.Add(levelID, newLeaderBoardEntry);
        }

        // Equal or faster times are kept. Example: stored 500, new 480 replaces it, updates rank
        // and saves; new 520 changes nothing and nothing is saved.
        if (timeTicks <= personalLeaderBoard[levelID].leaderboardData.courseTime || timeTicks == personalLeaderBoard[levelID].leaderboardData.courseTime)
        {
            personalLeaderBoard[levelID].leaderboardData.courseTime = timeTicks;
            personalLeaderBoard[levelID].rank = rank;

            SaveCachedLeaderboard();
        }

    }

    /// <summary>
    /// Searches every theme in order and returns the first level with a matching id, or null.
    /// </summary>
    public NWRefLevelData GetLevel(ObjectId lvlID)
    {
        foreach (NWRefThemeData c in Globals.GetCurrentThemeRefs())
        {
            foreach (NWRefLevelData j in c.levels)
            {
                if (j.levelID == lvlID)
                {
                    return j;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// themeIndex must be a valid index into the current theme list, or the indexer throws.
    /// </summary>
    public NWRefLevelData GetLevel(ObjectId lvlID,int themeIndex)
    {
        foreach ( NWRefLevelData j in Globals.GetCurrentThemeRefs()[themeIndex].levels)
        {
            if (j.levelID == lvlID)
            {
                return j;
            }
        }
        return null;
    }


    /// <summary>
    /// Thresholds are tested from index 2 down to 0 and the first one the time does not exceed sets
    /// the stars. Example: targets {600, 450, 300} and time 400 fails 300, meets 450, adding 2.
    /// Uncached and midoriyama levels add nothing.
    /// </summary>
    public int GetThemeStars(int themeIndex)
    {
        int stars = 0;
        foreach (NWRefLevelData j in Globals.GetCurrentThemeRefs()[themeIndex].levels)
        {
            string stageId = j.levelID.ToString();
            if (cachedLeaderBoard.ContainsKey(stageId)&& !j.midoriyama)
            {
                Int64 time = cachedLeaderBoard[stageId].leaderboardData.courseTime;
                if (time <= j.targetTimes[2])
                {
                    stars += 3;
                }
                else if (time <= j.targetTimes[1])
                {
                    stars += 2;
                }
                else if (time <= j.targetTimes[0])
                {
                    stars += 1;
                }
            }
        }
        return stars;
    }

    /// <summary>
    /// Gives the maximum reachable: 3 for each non-midoriyama level.
    /// </summary>
    public int GetThemeStarsTotal(int themeIndex)
    {
        int stars = 0;
        foreach (NWRefLevelData j in Globals.GetCurrentThemeRefs()[themeIndex].levels)
        {
            if (j.midoriyama)
                continue;
            stars += 3;
        }
        return stars;
    }

    /// <summary>
    /// Each cached time is truncated to whole seconds before summing: 90.7 s and 60.2 s give 150. A
    /// non-midoriyama level with no cached time returns 999999 at once. A midoriyama level is
    /// skipped when uncached but counted when cached.
    /// </summary>
    public int GetThemeTimeInSeconds(int themeIndex)
    {
        int time = 0;
        foreach (NWRefLevelData j in Globals.GetCurrentThemeRefs()[themeIndex].levels)
        {
            string stageId = j.levelID.ToString();
            if (cachedLeaderBoard.ContainsKey(stageId))
            {
                time += (int)TimeSpan.FromTicks(cachedLeaderBoard[stageId].leaderboardData.courseTime).TotalSeconds;
            }
            else if(!j.midoriyama)
            {
                return 999999;
            }
            
        }
        return time;
    }

    /// <summary>
    /// Finds the level across all themes; a stage with no cached time gives 0.
    /// </summary>
    public int GetLevelStars(ObjectId lvlID)
    {
        int star = 0;
        
        NWRefLevelData level = GetLevel(lvlID);

        if (cachedLeaderBoard.ContainsKey(lvlID.ToString()))
        {
            Int64 time = cachedLeaderBoard[lvlID.ToString()].leaderboardData.courseTime;
            if (time <= level.targetTimes[2])
            {
                star += 3;
            }
            else if (time <= level.targetTimes[1])
            {
                star += 2;
            }
            else if (time <= level.targetTimes[0])
            {
                star += 1;
            }
        }
        return star;
    }

    public int GetLevelStars(ObjectId lvlID, int themeIndex)
    {
        int star = 0;

        NWRefLevelData level = GetLevel(lvlID,themeIndex);

        // Returns 0 when the level is not in that theme or has no cached time.
        if (level != null && cachedLeaderBoard.ContainsKey(lvlID.ToString()))
        {
            Int64 time = cachedLeaderBoard[lvlID.ToString()].leaderboardData.courseTime;
            if (time <= level.targetTimes[2])
            {
                star += 3;
            }
            else if (time <= level.targetTimes[1])
            {
                star += 2;
            }
            else if (time <= level.targetTimes[0])
            {
                star += 1;
            }
        }

        return star;
    }


    /// <summary>
    /// Any cached time counts, whatever its stars.
    /// </summary>
    public bool StageAtempted(ObjectId lvlID)
    {
        if (cachedLeaderBoard.ContainsKey(lvlID.ToString()))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool StageCompleted(Dictionary<string, NWLeaderboardDisplayData> levelData, ObjectId lvlID)
    {
        // Star counts are never negative, so any key present in levelData counts as completed. The
        // star lookup itself reads cachedLeaderBoard, not levelData.
        if (levelData.ContainsKey(lvlID.ToString()))
        {
            return GetLevelStars(lvlID) >= 0;
        }
        else
        {
            // Without a time, found loot for the stage completes it; null loot entries are
            // skipped.
            foreach (NWMidoriyamaLootData data in LootManager.Instance.LootFound.data)
            {
                if (data == null)
                    continue;

                if (data.levelID == lvlID)
                {
                   return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// In SinglePractice, loot never counts toward completion, so only a cached time does.
    /// </summary>
    public bool StageCompleted(ObjectId lvlID)
    {
        // In SinglePractice every stage reports completed before any cache or loot lookup.
        if (Globals.mode == NinjaWarriorClassLib.Mode.SinglePractice)
        {
            return true;
        }

        if (cachedLeaderBoard.ContainsKey(lvlID.ToString()))
        {
            return GetLevelStars(lvlID) >= 0;
        }
        else
        {
            foreach (NWMidoriyamaLootData data in LootManager.Instance.LootFound.data)
            {
                if (Globals.mode == NinjaWarriorClassLib.Mode.SinglePractice)
                    continue;

                if (data.levelID == lvlID)
                {
                    return true;
                }
            }

            return false;
        }
    }

    //levelIndex updated here for ease 
    public bool StageUnlocked(ObjectId lvlID, int themeIndex)
    {
        // In SinglePlayer mode queries must read local personal times, so the cache is replaced
        // before checking.
        if (Globals.mode == NinjaWarriorClassLib.Mode.SinglePlayer)
        {
            Leaderboard.SetPersonalAsCache();
        }

        // A completed stage with at least one star in this theme is unlocked without checking its
        // predecessor.
        if (StageCompleted(lvlID) && GetLevelStars(lvlID, themeIndex) >= 1)
        {
            return true;
        }

        List<NWRefThemeData> themes = Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs();
        
        int levelIndex = 0;
        
        //checks level
        for (int l = 0; l < themes[themeIndex].levels.Count; l++)
        {
            if (themes[themeIndex].levels[l].levelID == lvlID)
            {
                levelIndex = l;
                break;
            }
        }

        if (Globals.mode == NinjaWarriorClassLib.Mode.SinglePractice)
        {
            // Reaching here in SinglePractice means the stage has under one star; it is unlocked
            // only if it has any cached time.
            return cachedLeaderBoard.ContainsKey(themes[themeIndex].levels[levelIndex].levelID.ToString());
        }

        // The predecessor is the previous stage. Example: themeIndex 1, levelIndex 0 uses theme
        // 0's last stage. The first stage of theme 0 has none and is always unlocked.
        int lastThemeIndex = themeIndex;
        int lastLevelIndex = levelIndex-1;

        if(lastLevelIndex < 0)
        {
            lastThemeIndex-= 1;
            if(lastThemeIndex <0)
            {
                return true;
            }

            lastLevelIndex = themes[lastThemeIndex].levels.Count - 1;
        }

        // A midoriyama stage needs the theme's star total to reach its midoriyamaStarLock and a
        // predecessor with at least one star.
        if (themes[themeIndex].levels[levelIndex].midoriyama)
        {
            return GetThemeStars(themeIndex) >= themes[themeIndex].levels[levelIndex].midoriyamaStarLock && GetLevelStars(themes[lastThemeIndex].levels[lastLevelIndex].levelID, lastThemeIndex) >= 1;
        }
        else if (themes[lastThemeIndex].levels[lastLevelIndex].midoriyama)
        {
            foreach (NWMidoriyamaLootData data in LootManager.Instance.LootFound.data)
            {
                if (data.levelID == themes[lastThemeIndex].levels[lastLevelIndex].levelID)
                {
                    return true;
                }
            }

            return false;
        }

        return GetLevelStars(themes[lastThemeIndex].levels[lastLevelIndex].levelID, lastThemeIndex) >= 1;
    }

    /// <summary>
    /// Returns the theme and stage indexes of the last stage whose previous stage was cleared: a
    /// time within targetTimes[0], or loot found for a midoriyama stage. SinglePractice skips midoriyama
    /// predecessors. Defaults to (0,0).
    /// </summary>
    public Pair<int, int> GetLatestPlayerProgress()
    {
        Pair<int, int> currentProgress = new Pair<int,int>(0,0);
        List<NWRefThemeData> themes = Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs();

        // Every stage is scanned and each qualifying one overwrites the result, so the last
        // qualifying stage wins, not the first gap.
        for (int i = 0; i < themes.Count; i++)
        {
            for (int j = 0; j < themes[i].levels.Count; j++)
            {
                int ti = i;
                int li = j - 1;
               
                if (li < 0)
                {
                    ti -= 1;
                    if (ti < 0)
                    {
                        // The first stage of theme 0 has no predecessor and is skipped; it is
                        // covered by the (0,0) default.
                        continue;
                    }
                    li = themes[ti].levels.Count - 1;
                }

                if (themes[ti].levels[li].midoriyama)
                {
                    if (Globals.mode != NinjaWarriorClassLib.Mode.SinglePractice)
                    {
                        foreach (NWMidoriyamaLootData data in LootManager.Instance.LootFound.data)
                        {
                            if (data.levelID == themes[ti].levels[li].levelID)
                            {
                                currentProgress.Item1 = i;
                                currentProgress.Item2 = j;
                                // The break leaves only the loot loop; the stage scan goes on.
                                break;
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }

                }
                else
                {
                    // targetTimes[0] is the one-star threshold used by the star methods, so the
                    // predecessor needs at least one star's time.
                    if (cachedLeaderBoard.ContainsKey(themes[ti].levels[li].levelID.ToString()) && cachedLeaderBoard[themes[ti].levels[li].levelID.ToString()].leaderboardData.courseTime <= themes[ti].levels[li].targetTimes[0])
                    {
                        currentProgress.Item1 = i;
                        currentProgress.Item2 = j;
                    }
                }
            }
        }

        return currentProgress;
    }
}
