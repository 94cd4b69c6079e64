// Stand-in game server: its state in memory, the dispatch by command and the shared helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Achievements;

namespace GameServer
{
    internal partial class Game
    {
        private class Refused : Exception
        {
            public ErrorCode code;
            public Refused(ErrorCode code) { this.code = code; }
        }

        private readonly RefData refs;
        private readonly string filesDir;
        private readonly string filesURL;
        private readonly List<NWRefHashData> hashes = new List<NWRefHashData>();
        private readonly Dictionary<string, Func<string, ReplyBase>> handlers = new Dictionary<string, Func<string, ReplyBase>>();
        private readonly Dictionary<ObjectId, Account> accounts = new Dictionary<ObjectId, Account>();
        private readonly Dictionary<ObjectId, Dojo> dojos = new Dictionary<ObjectId, Dojo>();
        private readonly Dictionary<ObjectId, List<NWWallMessage>> walls = new Dictionary<ObjectId, List<NWWallMessage>>();
        private readonly List<Entry> entries = new List<Entry>();
        // Seeded: each start of the server draws the same sequence, so that runs repeat.
        private readonly Random random = new Random(1);
        private string who;

        public Game(string dataFile, string filesDir, string filesURL, string serverVersion)
        {
            refs = JsonMapper.ToObject<RefData>(File.ReadAllText(dataFile));
            refs.serverVersion = serverVersion ?? refs.serverVersion;
            this.filesDir = filesDir;
            this.filesURL = filesURL;
            // The file store's bundles, blank (with some content: the client counts an empty bundle as missing):
            // the avatar base, both forms of each avatar part, each level and its theme.
            List<string> bundles = new List<string> { "Avatar/nw_rig_001-characterbase.assetbundle" };
            foreach (NWRefAvatarPartData part in refs.items.avatarParts)
                foreach (string asset in new[] { part.assetName, part.assetNameFemale })
                    bundles.Add("Avatar/" + (asset.IndexOf("generic", StringComparison.OrdinalIgnoreCase) >= 0 ? "none-" : "nw_rig_001-") + asset + ".assetbundle");
            foreach (NWRefThemeData theme in refs.themes.data.Concat(refs.themes.specialCompThemes))
                foreach (NWRefLevelData level in theme.levels)
                    bundles.AddRange(new[] { "Levels/" + level.name + ".levelbundle", "Themes/" + level.name.Split('_')[0] + "_theme.assetbundle" });
            foreach (string bundle in bundles)
            {
                string file = Path.Combine(filesDir, "Android", bundle);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                if (!File.Exists(file))
                    File.WriteAllText(file, bundle);
            }
            // Seeded profile pictures (blank) in the profilepics bucket, named by player id.
            Directory.CreateDirectory(Path.Combine(filesDir, "profilepics"));
            foreach (ObjectId id in refs.seedProfilePics)
                File.WriteAllText(Path.Combine(filesDir, "profilepics", id.ToString()), "profile picture");
            DateTime changed = Second(File.GetLastWriteTimeUtc(dataFile));
            foreach (Achievement achievement in refs.achievements)
                achievement.lastUpdated = changed;
            Hash("nw_globals", refs.globals);
            Hash("nw_ref_achievements", refs.achievements);
            Hash("nw_ref_color", refs.colors.colorRefs);
            Hash("nw_ref_avatarparts", refs.items.avatarParts);
            Hash("nw_ref_boosts", refs.items.boosts);
            Hash("nw_ref_crafting", refs.items.craftingItems);
            Hash("nw_ref_enhance", refs.items.enhance);
            Hash("nw_ref_evolve", refs.items.evolve);
            Hash("nw_ref_levelthemes", refs.themes);
            Hash("nw_ref_playerlevel", refs.playerLevels.data);
            Hash("nw_ref_special_comp", refs.specialComp);
            Hash("nw_ref_shields", refs.purchasables.shields);
            Hash("nw_ref_money_purchase", refs.purchasables.money);
            Hash("nw_ref_inv_slots_purchase", refs.purchasables.invSlots);
            RegisterPlayer();
            RegisterSocial();
            RegisterPlay();
            Seed();
        }

        private void Seed()
        {
            foreach (NWDojoData dojo in refs.seedDojos)
            {
                dojo.dateCreate = Now();
                dojos.Add(dojo._id, new Dojo { data = dojo });
            }
            foreach (Account a in refs.seedPlayers)
            {
                a.data.countXPToNextLevel = (uint)refs.playerLevels.data[a.data.countLevel].xp;
                accounts.Add(a.data._id, a);
                if (dojos.ContainsKey(a.data.dojoID))
                    dojos[a.data.dojoID].members.Add(a.data._id);
                foreach (NWInvItemBase item in a.inv.avatarParts.Concat<NWInvItemBase>(a.inv.boosts).Concat(a.inv.craftingItems))
                {
                    item.accountID = a.data._id;
                    item.claimBy = Now().AddDays(refs.giftClaimDays);
                    item.repliedAt = Now();
                    if (!a.collected.Contains(item.refID))
                        a.collected.Add(item.refID);
                }
            }
            foreach (NWRelationshipData friend in refs.seedFriends)
                accounts[friend.accountID].friends[friend.friendID] = friend.status;
            foreach (NWWallMessage message in refs.seedWallMessages)
            {
                message._id = ObjectId.GenerateNewId();
                message.dateSent = Now();
                Wall(message.receiverID).Add(message);
            }
            foreach (NWLeaderboardEntryData run in refs.seedRuns)
            {
                entries.Add(new Entry { data = Stamp(accounts[run.accountID], run), at = Now() });
                string ghost = Path.Combine(filesDir, "replays", run.accountID.ToString() + run.challengeID.ToString());
                Directory.CreateDirectory(Path.GetDirectoryName(ghost));
                if (!File.Exists(ghost))
                    File.WriteAllBytes(ghost, Ghost(run.courseTime / (float)TimeSpan.TicksPerSecond));
            }
        }

        // A ghost in ReplayManager.ToBytes's layout, deflated as the game's CLZF2 stand-in does it:
        // the sample rate; the key streams y, z and roty sampled at that rate; the "anim" events
        // (play type, clip, time, queue mode, start). This one runs from the spawn to the finish.
        private byte[] Ghost(float seconds)
        {
            const byte rate = 20;
            MemoryStream raw = new MemoryStream();
            BinaryWriter w = new BinaryWriter(raw);
            int count = 1 + (int)(seconds * rate);
            w.Write(rate);
            w.Write((byte)3);
            foreach (string stream in new[] { "y", "z", "roty" })
            {
                w.Write(stream);
                w.Write(count);
                for (int i = 0; i < count; i++)
                    w.Write(stream == "z" ? Math.Min(i / (float)rate / seconds, 1) * refs.seedGhostLength : 0f);
            }
            w.Write((byte)1);
            w.Write("anim");
            w.Write(1);
            w.Write((byte)0);
            w.Write("NW_run_001");
            w.Write(0f);
            w.Write((byte)0);
            w.Write(0f);
            w.Flush();
            MemoryStream packed = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(packed, CompressionMode.Compress))
                raw.WriteTo(deflate);
            return packed.ToArray();
        }

        private void Hash(string collection, object data)
        {
            byte[] md5 = MD5.HashData(Encoding.UTF8.GetBytes(JsonMapper.ToJson(data)));
            hashes.Add(new NWRefHashData { collection = collection, crc = Convert.ToHexString(md5).ToLowerInvariant() });
        }

        private void On<T>(string command, Func<T, ReplyBase> handler)
        {
            handlers.Add(command, json => handler(JsonMapper.ToObject<T>(json)));
        }

        // The encrypted side is the caller's; this takes and gives JSON and logs one line.
        public string Handle(string command, string json)
        {
            lock (this)
            {
                who = "-";
                ReplyBase reply;
                string note = "";
                try
                {
                    Func<string, ReplyBase> handler;
                    if (!handlers.TryGetValue(command, out handler))
                        throw new Refused(ErrorCode.ERROR_ARGUMENTS);
                    reply = handler(json);
                    if (reply.errorCode == 0)
                        reply.errorCode = ErrorCode.SUCCESS;
                }
                catch (Refused refused)
                {
                    reply = new ReplyBase { errorCode = refused.code };
                }
                catch (Exception e)
                {
                    reply = new ReplyBase { errorCode = ErrorCode.ERROR_EXCEPTION };
                    note = " " + e.GetType().Name + ": " + e.Message;
                }
                reply.repliedAt = Now();
                Console.WriteLine(command + " " + who + " " + reply.errorCode + note);
                return JsonMapper.ToJson(reply);
            }
        }

        // Times are kept to the second, as LitJson carries them, so "newer than" compares exactly.
        private static DateTime Second(DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond);
        }

        private static DateTime Now()
        {
            return Second(DateTime.UtcNow);
        }

        private static void Check(bool ok, ErrorCode code = ErrorCode.ERROR_GENERIC)
        {
            if (!ok)
                throw new Refused(code);
        }

        private Account Acc(ObjectId id)
        {
            Account account;
            Check(accounts.TryGetValue(id, out account), ErrorCode.ERROR_ARGUMENTS);
            if (who == "-")
                who = account.data.name;
            return account;
        }

        private static void Pay(Account a, int coins, int gems)
        {
            Check(a.data.countCoins >= coins && a.data.countGems >= gems);
            a.data.countCoins -= coins;
            a.data.countGems -= gems;
        }

        // Its coin price, or its gem price when it has no coin price.
        private static void Pay(Account a, NWPurchasableItemBase item)
        {
            Pay(a, item.costCoin, item.costCoin > 0 ? 0 : item.costGem);
        }

        private NWRefItemBase Ref(ObjectId refID, ItemType type)
        {
            NWRefItemBase found = null;
            if (type == ItemType.AvatarPart)
                found = refs.items.avatarParts.Find(r => r._id == refID);
            else if (type == ItemType.Boost)
                found = refs.items.boosts.Find(r => r._id == refID);
            else if (type == ItemType.Crafting)
                found = refs.items.craftingItems.Find(r => r._id == refID);
            Check(found != null, ErrorCode.ERROR_ARGUMENTS);
            return found;
        }

        private NWInvItemBase Give(Account a, ObjectId refID, ItemType type, int count, bool claimed)
        {
            Ref(refID, type);
            // A boost joins the stack of its reference, as the game's BoostItemsManager.Add does.
            NWBoostData stack = a.inv.boosts.Find(b => type == ItemType.Boost && claimed && b.claimed && b.refID == refID);
            if (stack != null)
            {
                stack.levelOrCount += count;
                return stack;
            }
            NWInvItemBase item;
            if (type == ItemType.AvatarPart)
                a.inv.avatarParts.Add((NWAvatarPartsData)(item = new NWAvatarPartsData()));
            else if (type == ItemType.Boost)
                a.inv.boosts.Add((NWBoostData)(item = new NWBoostData()));
            else
                a.inv.craftingItems.Add((NWCraftingItemData)(item = new NWCraftingItemData()));
            item._id = ObjectId.GenerateNewId();
            item.accountID = a.data._id;
            item.refID = refID;
            item.itemType = type;
            item.levelOrCount = count;
            item.claimed = claimed;
            item.claimBy = Now().AddDays(refs.giftClaimDays);
            item.errorCode = ErrorCode.SUCCESS;
            item.repliedAt = Now();
            if (!a.collected.Contains(refID))
                a.collected.Add(refID);
            return item;
        }

        private static NWInvItemBase Item(Account a, ObjectId id)
        {
            NWInvItemBase item = (NWInvItemBase)a.inv.avatarParts.Find(i => i._id == id)
                ?? (NWInvItemBase)a.inv.boosts.Find(i => i._id == id) ?? a.inv.craftingItems.Find(i => i._id == id);
            Check(item != null, ErrorCode.ERROR_ARGUMENTS);
            return item;
        }

        private static void Take(Account a, NWInvItemBase item)
        {
            a.inv.avatarParts.Remove(item as NWAvatarPartsData);
            a.inv.boosts.Remove(item as NWBoostData);
            a.inv.craftingItems.Remove(item as NWCraftingItemData);
            int slot = a.data.equippedAvatarItems.IndexOf(item._id);
            if (slot >= 0)
                a.data.equippedAvatarItems[slot] = ObjectId.Empty;
        }

        // As the client's NWPlayer.UpdateXp: each level reached pays its row's rewards and item.
        private void AddXp(Account a, int xp, List<ObjectId> newItems)
        {
            NWPlayerData d = a.data;
            List<NWPlayerLevelData> levels = refs.playerLevels.data;
            d.countXP += (uint)xp;
            while (d.countXP >= d.countXPToNextLevel && d.countLevel + 1 < levels.Count)
            {
                d.countLevel++;
                NWPlayerLevelData reached = levels[d.countLevel - 1];
                d.countXPToNextLevel = (uint)levels[d.countLevel].xp;
                d.countCoins += reached.rewards[0];
                d.countGems += reached.rewards[1];
                d.countNinjaPoints += reached.rewards[2];
                if (reached.rewardItem != null && reached.rewardItem._id != ObjectId.Empty)
                    newItems.Add(Give(a, reached.rewardItem._id, reached.rewardItem.itemType, 1, true)._id);
            }
        }

        // Gives a loot container's contents; the reply carries the whole reference item.
        private NWLootContainerReward Loot(Account a, NWLootContainer loot)
        {
            NWLootContainerReward reward = new NWLootContainerReward { lootContainer = new NWLootContainer { type = loot.type, moneyValue = loot.moneyValue } };
            if (loot.type == LootType.Item)
            {
                reward.lootContainer.item = Ref(loot.item._id, loot.item.itemType);
                reward.invItemID = Give(a, loot.item._id, loot.item.itemType, 1, true)._id;
            }
            else if (loot.type == LootType.Coin)
                a.data.countCoins += loot.moneyValue;
            else
                a.data.countGems += loot.moneyValue;
            return reward;
        }

        private T Pick<T>(List<T> list)
        {
            return list[random.Next(list.Count)];
        }

        private static NWFriendData FriendData(Account a, NWRelationshipData.RelationStatus status)
        {
            return new NWFriendData(a.data._id, a.data.name) { level = a.data.countLevel, status = status };
        }

        private Dojo DojoOf(Account a)
        {
            Dojo dojo;
            dojos.TryGetValue(a.data.dojoID, out dojo);
            return dojo;
        }

        // A window of count items around index (the top when index is 0).
        private static List<T> Around<T>(List<T> sorted, int index, int count)
        {
            int start = Math.Max(0, Math.Min(index - count / 2, sorted.Count - count));
            return sorted.Skip(start).Take(count).ToList();
        }

        private List<Account> ByNinjaPoints()
        {
            return accounts.Values.OrderByDescending(a => a.data.countNinjaPoints).ToList();
        }

        private List<Dojo> DojosByNinjaPoints()
        {
            foreach (Dojo dojo in dojos.Values)
            {
                dojo.data.countNinjaPoints = dojo.members.Sum(id => accounts[id].data.countNinjaPoints);
                dojo.data.countLifetimeNinjaPointsGained = dojo.data.countNinjaPoints;
                dojo.data.countMemebers = dojo.members.Count;
            }
            return dojos.Values.OrderByDescending(d => d.data.countNinjaPoints).ToList();
        }
    }
}
