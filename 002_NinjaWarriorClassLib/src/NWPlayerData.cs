/*
 * Full player state sent in replies: name, devices and session, appearance, level and XP,
 * currency, logins and chests, inventory slots and equipment, friends, dojo membership and
 * standing, solo rank, and dates and flags for gacha, login bonus, shield, special competition,
 * reward box and tutorial. Lists start empty, and dates default to DateTime.MinValue until set.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class NWPlayerData : ReplyBase
    {
        public string name;
        public List<string> mobileIDs = new List<string>();
        public string sessionID;
        public bool isFemale;
        public ObjectId skinColor;
        public int countLevel;
        /// <summary>
        /// These counters are unsigned, unlike the coin and gem counts, so subtracting past zero in
        /// unchecked code wraps around to a huge value instead of going negative.
        /// </summary>
        public uint countXP;
        public uint countXPToNextLevel;
        public int countCoins;
        public int countGems;
        public int countNinjaPoints;
        public uint countLogin;
        public uint countTreasureChests;
        public int inventorySlots;
        public List<ObjectId> equippedAvatarItems = new List<ObjectId>();
        public List<NWFriendData> friendList = new List<NWFriendData>();
        public ObjectId dojoID;
        public NWDojoData.DojoRank dojoRank;
        public int dojoPosition;
        public int rankInDojo;
        public int countDojoPoints;
        public int soloRank;
        public DateTime dateLastGacha;
        public DateTime dateLastLoginBonus;
        public DateTime dateShieldOver;
        public long shieldDuration;
        public bool inSpecialComp;
        public bool rewardBoxVisited;
        public int tutorialProgress;

        public NWPlayerData() { }
    }
}
