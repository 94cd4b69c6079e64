// Stand-in game server: friends, invites, gifts, message walls, dojos and profiles.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;
using RelationStatus = NinjaWarriorClassLib.NWRelationshipData.RelationStatus;
using DojoRank = NinjaWarriorClassLib.NWDojoData.DojoRank;

namespace GameServer
{
    internal partial class Game
    {
        private void RegisterSocial()
        {
            // A friend request shows up in the other player's list as PENDING.
            On<NWRelationshipData>("NWADDFRIEND", s =>
            {
                Account a = Acc(s.accountID), b = Acc(s.friendID);
                Check(a != b, ErrorCode.ERROR_ARGUMENTS);
                Check(!a.friends.ContainsKey(b.data._id) && !b.friends.ContainsKey(a.data._id));
                b.friends[a.data._id] = RelationStatus.PENDING;
                return FriendData(b, RelationStatus.PENDING);
            });
            On<NWRelationshipData>(ServerConnSettings.NWRespondFriendRequest, s =>
            {
                Account a = Acc(s.accountID), b = Acc(s.friendID);
                Check(a.friends.ContainsKey(b.data._id) && s.status != RelationStatus.PENDING, ErrorCode.ERROR_ARGUMENTS);
                if (s.status == RelationStatus.NONE)
                    a.friends.Remove(b.data._id);
                else
                    a.friends[b.data._id] = s.status;
                if (s.status == RelationStatus.FRIENDS)
                    b.friends[a.data._id] = RelationStatus.FRIENDS;
                return FriendData(b, s.status);
            });
            On<NWRelationshipData>(ServerConnSettings.NWRemoveFriend, s =>
            {
                Account a = Acc(s.accountID), b = Acc(s.friendID);
                Check(a.friends.Remove(b.data._id), ErrorCode.ERROR_ARGUMENTS);
                b.friends.Remove(a.data._id);
                return new NWGenericReply { message = b.data.name + " removed" };
            });
            On<NWIdParams>("NWGETFRIENDS", s => new NWFriendDataList { friendDataList = Acc(s.accountID).friends.Select(f => FriendData(accounts[f.Key], f.Value)).ToList() });
            On<NWFriendData>("NWFINDFRIEND", s =>
            {
                string name = (s.userName ?? "").Trim();
                Check(name.Replace(" ", "").Length >= 3, ErrorCode.ERROR_ARGUMENTS);
                return new NWFriendDataList { friendDataList = accounts.Values.Where(x => x.data.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Select(x => FriendData(x, RelationStatus.NONE)).ToList() };
            });
            // Outside ids (Facebook, Game Center) are matched against the ids players logged in with.
            On<NWConnectFriendsParams>("NWCONNECTFRIENDSFB", ConnectFriends);
            On<NWConnectFriendsParams>("NWCONNECTFRIENDSGC", ConnectFriends);
            On<NWFriendInviteData>(ServerConnSettings.NWSaveFriendInvite, s =>
            {
                Account a = Acc(s._id);
                if (a.inviteID == null)
                    a.inviteID = a.data._id.ToString().Substring(16);
                return new NWFriendInviteData { _id = a.data._id, inviteID = a.inviteID };
            });
            // The client then acquires the item itself (NWACQUIREITEM, as a reward).
            On<NWFriendInviteData>(ServerConnSettings.NWRedeemInviteRewards, s =>
            {
                Account a = Acc(s._id);
                Account inviter = accounts.Values.FirstOrDefault(x => x.inviteID != null && x.inviteID == s.inviteID);
                Check(inviter != null && inviter != a, ErrorCode.ERROR_ARGUMENTS);
                Check(!a.inviteRedeemed);
                a.inviteRedeemed = true;
                NWLootContainer loot = refs.inviteReward;
                return new NWLootContainerReward { lootContainer = new NWLootContainer { type = loot.type, item = Ref(loot.item._id, loot.item.itemType) } };
            });
            On<NWAvatarPartsGiftWrapper>("NWGIVEAVATARPARTGIFT", s =>
            {
                Account from = Owner(s.avatarPart._id);
                return Gift(from, Item(from, s.avatarPart._id), Acc(s.recipientId), false);
            });
            On<NWBoosterItemGiftWrapper>("NWGIVEBOOSTITEMGIFT", s =>
            {
                Account from = Owner(s.boosterGift._id);
                return Gift(from, Item(from, s.boosterGift._id), Acc(s.recipientId), false);
            });
            On<NWCraftingItemGiftWrapper>("NWGIVECRAFTINGITEMGIFT", s =>
            {
                Account from = Owner(s.craftingItem._id);
                return Gift(from, Item(from, s.craftingItem._id), Acc(s.recipientId), false);
            });
            // A wall is a player's (id) or a dojo's (id); a gift goes with its message to a player.
            On<NWWallMessage>("NWSENDWALLMESSAGE", s =>
            {
                Account sender = Acc(s.senderID);
                Check(accounts.ContainsKey(s.receiverID) || dojos.ContainsKey(s.receiverID), ErrorCode.ERROR_ARGUMENTS);
                if (s.giftID != ObjectId.Empty)
                {
                    Check(accounts.ContainsKey(s.receiverID), ErrorCode.ERROR_ARGUMENTS);
                    Gift(sender, Item(sender, s.giftID), accounts[s.receiverID], true);
                    s.type = WallMessageType.Gift;
                }
                s._id = ObjectId.GenerateNewId();
                s.dateSent = Now();
                Wall(s.receiverID).Add(s);
                return new ReplyBase();
            });
            On<NWGetWallMessageParams>("NWCHECKNEWWALLMESSAGES", s =>
            {
                Acc(s.accountID);
                List<NWWallMessage> news = Wall(s.reqWallID).FindAll(m => m.dateSent > s.lastChecked);
                return new NWCheckWallReply { messageCount = news.Count, showBattleLog = news.Exists(m => m.type == WallMessageType.Battle) };
            });
            On<NWGetWallMessageParams>("NWGETALLWALLMESSAGES", s => Messages(s.reqWallID, DateTime.MinValue));
            On<NWGetWallMessageParams>(ServerConnSettings.NWReceiveBoardMessages, s =>
            {
                Acc(s.accountID);
                return Messages(s.reqWallID, s.lastChecked);
            });
            On<NWDojoCreateData>("NWDOJOCREATE", s =>
            {
                Account a = Acc(s.accountID);
                string name = (s.dojoName ?? "").Trim();
                Check(name.Length > 0, ErrorCode.ERROR_ARGUMENTS);
                Check(a.data.dojoID == ObjectId.Empty && FindDojo(name) == null);
                Dojo dojo = new Dojo { data = new NWDojoData { _id = ObjectId.GenerateNewId(), name = name, message = s.dojoMessage, imageURL = s.dojoIcon, dateCreate = Now() } };
                dojos.Add(dojo.data._id, dojo);
                dojo.members.Add(a.data._id);
                a.data.dojoID = dojo.data._id;
                a.data.dojoRank = DojoRank.MASTER;
                return new NWDojoJoinReply { _id = dojo.data._id, joinResult = NWDojoJoinReply.JoinState.SUCCESS_CREATED };
            });
            On<NWDojoEditData>("NWDOJOEDIT", s =>
            {
                Account a = Acc(s.accountID);
                Dojo dojo = Member(a, s.dojoID);
                string name = (s.dojoName ?? "").Trim();
                Check(name.Length > 0, ErrorCode.ERROR_ARGUMENTS);
                Check(a.data.dojoRank >= DojoRank.SENSEI && (FindDojo(name) ?? dojo) == dojo);
                dojo.data.name = name;
                dojo.data.message = s.dojoMessage;
                dojo.data.imageURL = s.dojoIcon;
                return new ReplyBase();
            });
            On<NWDojoFindData>("NWDOJOFIND", s =>
            {
                Account a = Acc(s.accountID);
                DojosByNinjaPoints();
                Dojo dojo = s.dojoID != ObjectId.Empty ? (dojos.ContainsKey(s.dojoID) ? dojos[s.dojoID] : null) : FindDojo((s.dojoName ?? "").Trim());
                bool member = dojo != null && dojo.members.Contains(a.data._id);
                return new NWDojoFindReply { dojoData = dojo == null ? null : dojo.data, dojoRank = member ? a.data.dojoRank : DojoRank.NONE };
            });
            On<NWDojoJoinData>("NWDOJOJOIN", s =>
            {
                Account a = Acc(s.accountID);
                Check(dojos.ContainsKey(s.dojoID), ErrorCode.ERROR_ARGUMENTS);
                Check(a.data.dojoID == ObjectId.Empty);
                dojos[s.dojoID].members.Add(a.data._id);
                a.data.dojoID = s.dojoID;
                a.data.dojoRank = DojoRank.INITIATE;
                return new NWDojoJoinReply { _id = s.dojoID, joinResult = NWDojoJoinReply.JoinState.SUCCESS };
            });
            // The last member's leaving disbands the dojo; its master cannot leave others behind.
            On<NWDojoJoinData>("NWDOJOLEAVE", s =>
            {
                Account a = Acc(s.accountID);
                Dojo dojo = Member(a, s.dojoID);
                NWDojoLeaveReply reply = new NWDojoLeaveReply { leaveResult = NWDojoLeaveReply.LeaveState.SUCCESS };
                if (dojo.members.Count == 1)
                {
                    dojos.Remove(s.dojoID);
                    walls.Remove(s.dojoID);
                    reply.leaveResult = NWDojoLeaveReply.LeaveState.DISBANDED;
                }
                else if (a.data.dojoRank == DojoRank.MASTER)
                    return new NWDojoLeaveReply { leaveResult = NWDojoLeaveReply.LeaveState.ERR_CANT_LEAVE_NOT_EMPTY };
                dojo.members.Remove(a.data._id);
                a.data.dojoID = ObjectId.Empty;
                a.data.dojoRank = DojoRank.NONE;
                return reply;
            });
            On<NWDojoJoinData>("NWDOJOMEMBERLIST", s =>
            {
                Acc(s.accountID);
                Check(dojos.ContainsKey(s.dojoID), ErrorCode.ERROR_ARGUMENTS);
                // By ninja points, each with its zero-based place in the dojo.
                List<NWPlayerData> members = dojos[s.dojoID].members.Select(id => Public(accounts[id])).OrderByDescending(p => p.countNinjaPoints).ToList();
                for (int i = 0; i < members.Count; i++)
                {
                    members[i].dojoPosition = i;
                    members[i].countDojoPoints = members[i].countNinjaPoints;
                }
                return new NWDojoMemberListReply { memberList = members };
            });
            On<NWDojoFindData>("NWDOJOSEARCH", s =>
            {
                Acc(s.accountID);
                string name = (s.dojoName ?? "").Trim();
                return new NWDojoDataList { dojoList = DojosByNinjaPoints().Where(d => d.data.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).Select(d => d.data).ToList() };
            });
            // A master may set any rank, a sensei those below sensei; making another master makes
            // the old one a sensei, and NONE (a kick) takes the member out of the dojo.
            On<NWDojoChangeRankData>("NWDOJOCHANGERANK", s =>
            {
                Account a = Acc(s.accountID), target = Acc(s.accountIDTarget);
                Member(a, s.dojoID);
                Member(target, s.dojoID);
                Check(a != target && s.newRank != DojoRank.PENDING, ErrorCode.ERROR_ARGUMENTS);
                Check(a.data.dojoRank == DojoRank.MASTER || (a.data.dojoRank == DojoRank.SENSEI && s.newRank < DojoRank.SENSEI && target.data.dojoRank < DojoRank.SENSEI));
                target.data.dojoRank = s.newRank;
                if (s.newRank == DojoRank.MASTER)
                    a.data.dojoRank = DojoRank.SENSEI;
                if (s.newRank == DojoRank.NONE && dojos[s.dojoID].members.Remove(target.data._id))
                    target.data.dojoID = ObjectId.Empty;
                return new NWDojoRankChangeReply { rankResult = NWDojoRankChangeReply.RankChangeState.SUCCESS, newRank = s.newRank };
            });
            On<SentBase>("NWGETPLAYERPROFILE", s =>
            {
                Account a = Acc(s.accountID);
                DojosByNinjaPoints();
                Dojo dojo = DojoOf(a);
                return new NWPlayerProfileData
                {
                    _id = a.data._id,
                    playerData = Public(a),
                    dojoData = dojo == null ? null : dojo.data,
                    inventoryData = a.inv,
                    leaderboardTimesList = new NWLeaderboardEntryDataList { leaderboardEntries = entries.Where(e => e.data.accountID == a.data._id).Select(e => Ranked(e).data).ToList() },
                    storedAchievments = new NWStoredAchievements { storedAchievements = a.achievements }
                };
            });
        }

        private ReplyBase ConnectFriends(NWConnectFriendsParams s)
        {
            Account a = Acc(s.accountID);
            List<Account> found = accounts.Values.Where(x => x != a && x.data.mobileIDs.Intersect(s.friendIDs ?? new List<string>()).Any()
                && !(a.friends.ContainsKey(x.data._id) && a.friends[x.data._id] == RelationStatus.FRIENDS)).ToList();
            foreach (Account x in found)
            {
                a.friends[x.data._id] = RelationStatus.FRIENDS;
                x.friends[a.data._id] = RelationStatus.FRIENDS;
            }
            return new NWConnectFriendsReply { friendIDs = found.Select(x => FriendData(x, RelationStatus.FRIENDS)).ToList() };
        }

        // Moves an item to another player as an unclaimed gift: a whole avatar part or stack keeps
        // its id; otherwise one of a stack goes under a new id.
        private NWInvItemBase Gift(Account from, NWInvItemBase item, Account to, bool whole)
        {
            Check(from != to, ErrorCode.ERROR_ARGUMENTS);
            NWAvatarPartsData part = item as NWAvatarPartsData;
            bool all = part != null || whole || item.levelOrCount <= 1;
            if (all)
                Take(from, item);
            else
                item.levelOrCount--;
            NWInvItemBase gift = Give(to, item.refID, item.itemType, all ? item.levelOrCount : 1, false);
            if (all)
                gift._id = item._id;
            if (part != null)
                ((NWAvatarPartsData)gift).xp = part.xp;
            return gift;
        }

        private List<NWWallMessage> Wall(ObjectId id)
        {
            if (!walls.ContainsKey(id))
                walls[id] = new List<NWWallMessage>();
            return walls[id];
        }

        private NWReceivedWallMessageList Messages(ObjectId wallID, DateTime after)
        {
            return new NWReceivedWallMessageList
            {
                _id = wallID,
                messageList = Wall(wallID).Where(m => m.dateSent > after)
                    .Select(m => new NWWallMessageReceived { message = m, senderName = accounts.ContainsKey(m.senderID) ? accounts[m.senderID].data.name : "" }).ToList()
            };
        }

        private Dojo FindDojo(string name)
        {
            return dojos.Values.FirstOrDefault(d => string.Equals(d.data.name, name, StringComparison.OrdinalIgnoreCase));
        }

        private Dojo Member(Account a, ObjectId dojoID)
        {
            Check(dojos.ContainsKey(dojoID) && dojos[dojoID].members.Contains(a.data._id), ErrorCode.ERROR_ARGUMENTS);
            return dojos[dojoID];
        }
    }
}
