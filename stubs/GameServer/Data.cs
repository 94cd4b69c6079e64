// Stand-in game server: the shape of its reference data file (GameData.json) and of a player's state.
using System.Collections.Generic;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Achievements;

namespace GameServer
{
    internal class RefData
    {
        public string serverVersion;
        public NWGlobalsData globals;
        public NWRefThemeDataList themes;
        public NWRefAllItems items;
        public NWRefAvatarColorList colors;
        public List<Achievement> achievements;
        public NWPlayerLevelDataList playerLevels;
        public NWRefAllPurchasableItems purchasables;
        public NWRefSpecialCompData specialComp;
        public NWBannerData banner;
        // A new player: these values, then these items (avatar parts equipped in their slots).
        public NWPlayerData newPlayer;
        public List<NWAcquireItemData> newPlayerItems;
        // What a gacha pull, a day's login bonus, a Midoriyama loot box and a redeemed invite give
        // (item: only _id and itemType).
        public List<NWLootContainer> gachaLoot;
        public List<NWLootContainer> loginBonusLoot;
        public List<NWLootContainer> lootBoxLoot;
        public NWLootContainer inviteReward;
        // A finished run gives coins, gems, ninja points and XP, each times one plus its stars.
        public List<int> runRewards;
        public int randomOpponentCost;
        public int midoriyamaCoinValue;
        public int midoriyamaXP;
        public int giftClaimDays;
        // Players who have already played, each logged in by its mobile id (stubs/Player --login),
        // with who sees whom as a friend, their dojos (members by the players' dojoID), wall
        // messages (a player's or dojo's wall by receiverID), best runs and who has a profile picture.
        public List<Account> seedPlayers;
        public List<NWRelationshipData> seedFriends;
        public List<NWDojoData> seedDojos;
        public List<NWWallMessage> seedWallMessages;
        public List<NWLeaderboardEntryData> seedRuns;
        // Each seeded run's ghost (the file store's replays/<accountID><challengeID>, as the game
        // saves a run's keys) runs straight along +z from the spawn this far, the course scene's
        // finish line, in the run's course time.
        public float seedGhostLength;
        public List<ObjectId> seedProfilePics;
    }

    internal class Account
    {
        public NWPlayerData data;
        public NWInvAllItems inv = new NWInvAllItems();
        public List<ObjectId> collected = new List<ObjectId>();
        public Dictionary<ObjectId, NWRelationshipData.RelationStatus> friends = new Dictionary<ObjectId, NWRelationshipData.RelationStatus>();
        public List<NWSentAchievements> achievements = new List<NWSentAchievements>();
        public List<NWMidoriyamaLootData> loot = new List<NWMidoriyamaLootData>();
        public string inviteID;
        public bool inviteRedeemed;
    }

    internal class Dojo
    {
        public NWDojoData data;
        public List<ObjectId> members = new List<ObjectId>();
    }

    internal class Entry
    {
        public NWLeaderboardEntryData data;
        public System.DateTime at;
    }
}
