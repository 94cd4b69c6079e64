// Stand-in game server: a player's own commands (login, items, shop, currency, gifts, uploads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;

namespace GameServer
{
    internal partial class Game
    {
        private void RegisterPlayer()
        {
            On<NWLoginData>(ServerConnSettings.NWLogin, s =>
            {
                Check(!string.IsNullOrEmpty(s.mobileID), ErrorCode.ERROR_ARGUMENTS);
                Account a = accounts.Values.FirstOrDefault(x => x.data.mobileIDs.Contains(s.mobileID)) ?? NewAccount(s.mobileID);
                who = a.data.name;
                a.data.countLogin++;
                a.data.sessionID = Guid.NewGuid().ToString("N");
                return a.data;
            });
            On<SentBase>("NWGETPLAYERDATA", s => Public(Acc(s.accountID)));
            On<SentBase>("NWGETPLAYERINVENTORY", s => Acc(s.accountID).inv);
            On<SentBase>("NWGETCOLLECTEDITEMS", s => new NWItemCollectionList { _id = s.accountID, collectedItems = Acc(s.accountID).collected.FindAll(id => refs.items.avatarParts.Exists(r => r._id == id)) });
            On<NWChangeNameParams>("NWCHANGEPLAYERNAME", s =>
            {
                Account a = Acc(s.accountID);
                string name = (s.nameToChangeTo ?? "").Trim();
                Check(name.Length > 0, ErrorCode.ERROR_ARGUMENTS);
                Check(!accounts.Values.Any(x => x != a && string.Equals(x.data.name, name, StringComparison.OrdinalIgnoreCase)));
                a.data.name = name;
                return new NWChangeNameReply { nameChangedTo = name };
            });
            On<NWSendSkinGenderParams>("NWSETGENDERANDSKIN", s =>
            {
                Account a = Acc(s.accountID);
                Check(refs.colors.colorRefs.Exists(c => c._id == s.skinColor), ErrorCode.ERROR_ARGUMENTS);
                a.data.skinColor = s.skinColor;
                a.data.isFemale = s.isFemale;
                return new ReplyBase();
            });
            On<NWSetAvatarPartData>("NWSETAVATARPART", s =>
            {
                Account a = accounts.Values.FirstOrDefault(x => x.data.sessionID == s.sessionID);
                if (a == null)
                    return new NWSetAvatarPartReply { errorCode = ErrorCode.ERROR_GENERIC, avatarResponse = NWSetAvatarPartReply.AvatarResponseCode.UNAUTHORIZED };
                who = a.data.name;
                Check(s.slot >= 0 && s.slot < NWEquipmentSlot.Total, ErrorCode.ERROR_ARGUMENTS);
                // Hair and head hold a reference id; the other slots an owned, claimed part.
                if (s.avatarPartID != ObjectId.Empty && (s.slot == NWEquipmentSlot.SlotHair || s.slot == NWEquipmentSlot.SlotHead))
                    Check(refs.items.avatarParts.Exists(r => r._id == s.avatarPartID), ErrorCode.ERROR_ARGUMENTS);
                else if (s.avatarPartID != ObjectId.Empty)
                    Check(a.inv.avatarParts.Exists(p => p._id == s.avatarPartID && p.claimed), ErrorCode.ERROR_ARGUMENTS);
                a.data.equippedAvatarItems[(int)s.slot] = s.avatarPartID;
                return new NWSetAvatarPartReply();
            });
            On<NWTutorialProgressData>("NWSAVETUTORIALPROGRESS", s =>
            {
                // the step sent is the one just completed (the client counts on locally after it)
                Acc(s.accountID).data.tutorialProgress = s.tutorialProgress + 1;
                return new NWGenericReply { message = "tutorial step " + s.tutorialProgress };
            });
            On<NWAcquireCurrencyData>("NWACQUIRECURRENCY", s =>
            {
                NWPlayerData d = Acc(s.accountID).data;
                Check(s.purchaseType == PurchaseType.Cash || s.purchaseType == PurchaseType.Coins, ErrorCode.ERROR_ARGUMENTS);
                if (s.purchaseType == PurchaseType.Cash)
                {
                    Check(d.countGems + s.quantity >= 0);
                    d.countGems += s.quantity;
                }
                else
                {
                    Check(d.countCoins + s.quantity >= 0);
                    d.countCoins += s.quantity;
                }
                return new NWGenericReply { message = "coins " + d.countCoins + ", gems " + d.countGems };
            });
            On<NWAcquireItemData>("NWACQUIREITEM", s =>
            {
                Account a = Acc(s.accountID);
                NWRefItemBase r = Ref(s.itemRefID, s.itemType);
                Buy(a, new List<NWAcquireItemData> { s });
                // A coin or ninja-point refill is credited, not kept: as the client does.
                NWRefBoostData boost = r as NWRefBoostData;
                if (boost != null && (boost.statBoostValue[5] > 0 || boost.statBoostValue[6] > 0))
                {
                    if (boost.statBoostValue[5] > 0)
                        a.data.countCoins += (int)boost.statBoostValue[5];
                    else
                        a.data.countNinjaPoints += (int)boost.statBoostValue[6];
                    if (!a.collected.Contains(r._id))
                        a.collected.Add(r._id);
                    return new NWGenericReply { message = "refill" };
                }
                return new NWGenericReply { _id = Give(a, s.itemRefID, s.itemType, s.levelOrCount, true)._id, message = r.name };
            });
            On<NWAcquireItemDataList>(ServerConnSettings.NWPurchaseSet, s =>
            {
                Account a = Acc(s.accountID);
                Buy(a, s.data);
                return new NWRewardItemDataList { data = s.data.Select(d => new NWRewardItemData(Give(a, d.itemRefID, d.itemType, d.levelOrCount, true)._id, d)).ToList() };
            });
            On<NWSellItemData>("NWSELLITEM", s =>
            {
                Account a = Acc(s.accountID);
                NWInvItemBase item = Item(a, s.itemID);
                NWRefItemBase r = Ref(item.refID, item.itemType);
                int price;
                if (item is NWAvatarPartsData)
                {
                    price = ((NWRefAvatarPartData)r).sellAmount[item.levelOrCount - 1];
                    Take(a, item);
                }
                else
                {
                    Check(s.count > 0, ErrorCode.ERROR_ARGUMENTS);
                    price = (r is NWRefBoostData ? ((NWRefBoostData)r).sellAmount : ((NWRefCraftingData)r).sellAmount) * s.count;
                    if (item.levelOrCount <= s.count)
                        Take(a, item);
                    else
                        item.levelOrCount -= s.count;
                }
                a.data.countCoins += price;
                return new NWGenericReply { message = "sold for " + price };
            });
            On<NWUseBoostDataList>("NWUSEBOOST", s =>
            {
                if (s.data.Count == 0)
                    return new NWGenericReply { message = "nothing used" };
                Account a = Acc(s.data[0].accountID);
                foreach (IGrouping<ObjectId, NWUseBoostData> use in s.data.GroupBy(d => d.itemRefID))
                    Check(a.inv.boosts.Where(b => b.refID == use.Key && b.claimed).Sum(b => b.levelOrCount) >= use.Count(), ErrorCode.ERROR_ARGUMENTS);
                foreach (NWUseBoostData use in s.data)
                {
                    NWBoostData boost = a.inv.boosts.First(b => b.refID == use.itemRefID && b.claimed && b.levelOrCount > 0);
                    if (--boost.levelOrCount == 0)
                        Take(a, boost);
                }
                return new NWGenericReply { message = s.data.Count + " used" };
            });
            On<NWUseBoostData>("NWACTIVATESHIELD", s =>
            {
                Account a = Acc(s.accountID);
                NWRefShieldData shield = refs.purchasables.shields.Find(r => r._id == s.itemRefID);
                Check(shield != null, ErrorCode.ERROR_ARGUMENTS);
                Pay(a, shield);
                a.data.shieldDuration = shield.duration;
                a.data.dateShieldOver = Now() + new TimeSpan(shield.duration);
                return new NWGenericReply { message = shield.name };
            });
            On<NWUseBoostData>(ServerConnSettings.NWPurchaseInvSlots, s =>
            {
                Account a = Acc(s.accountID);
                NWRefInvSlotsPurchaseData slots = refs.purchasables.invSlots.Find(r => r._id == s.itemRefID);
                Check(slots != null, ErrorCode.ERROR_ARGUMENTS);
                Pay(a, slots);
                a.data.inventorySlots += slots.gainSlots;
                return new NWGenericReply { message = "slots " + a.data.inventorySlots };
            });
            On<NWUseBoostData>(ServerConnSettings.NWPurchaseMoney, s =>
            {
                Account a = Acc(s.accountID);
                NWRefMoneyPurchaseData money = Money(s.itemRefID);
                // A pack with no in-game price is paid for only through a store receipt.
                Check(money.costCoin > 0 || money.costGem > 0);
                Pay(a, money);
                return Credit(a, money);
            });
            // Store receipts: one the store was paid for pays for the money pack it names, once.
            On<NWReceiptData>("NWVALIDATERECEIPT", s => Credit(Receipt(s.accountID, s.receipt), Money(s.moneyPurchaseID)));
            On<NWGoogleReceiptData>("NWVALIDATEGOOGLERECEIPT", s => Credit(Receipt(s.accountID, s.purchaseData), Money(s.moneyPurchaseID)));
            On<NWAmazonReceiptData>("NWVALIDATEAMAZONRECEIPT", s => Credit(Receipt(s.accountID, s.receipt), Money(s.moneyPurchaseID)));
            On<NWEnhanceParams>("NWENHANCE", s =>
            {
                Account a = Acc(s.accountID);
                NWAvatarPartsData part = Part(a, s.baseID);
                Check(s.materialList.Count > 0 && !s.materialList.Contains(s.baseID) && s.materialList.Distinct().Count() == s.materialList.Count, ErrorCode.ERROR_ARGUMENTS);
                List<NWAvatarPartsData> materials = s.materialList.Select(id => Part(a, id)).ToList();
                int cost = 0, xp = 0;
                foreach (NWAvatarPartsData material in materials)
                {
                    NWRefEnhanceData row = Enhance(Ref(material.refID, ItemType.AvatarPart).rarity, material.levelOrCount);
                    Check(row != null, ErrorCode.ERROR_ARGUMENTS);
                    cost += row.costCoins;
                    xp += row.rewardXP;
                }
                Pay(a, cost, 0);
                foreach (NWAvatarPartsData material in materials)
                    Take(a, material);
                // costXP is the part's XP needed to reach that level.
                int rarity = Ref(part.refID, ItemType.AvatarPart).rarity;
                part.xp += xp;
                for (NWRefEnhanceData next; (next = Enhance(rarity, part.levelOrCount + 1)) != null && next.costXP > 0 && part.xp >= next.costXP; )
                    part.levelOrCount++;
                return new NWEnhanceReply { costCoins = cost, updatedItem = part };
            });
            On<NWEvolveParams>("NWEVOLVE", s =>
            {
                Account a = Acc(s.accountID);
                NWAvatarPartsData part = Part(a, s.baseID);
                NWRefAvatarPartData r = (NWRefAvatarPartData)Ref(part.refID, ItemType.AvatarPart);
                NWRefEvolveData row = refs.items.evolve.Find(e => e.level == part.levelOrCount && e.rarity == r.rarity);
                Check(r.evolveID != ObjectId.Empty && row != null && part.lockTillDate <= Now());
                Ref(r.evolveID, ItemType.AvatarPart);
                Pay(a, row.costCoins, 0);
                part.xp = 0;
                part.refID = r.evolveID;
                part.equipState = NWAvatarPartsData.EquipState.EVOLVE;
                part.lockTillDate = Now().AddSeconds(row.costTime);
                part.levelOrCount = 1;
                if (!a.collected.Contains(r.evolveID))
                    a.collected.Add(r.evolveID);
                return new NWEvolveReply { costCoins = row.costCoins, newRefID = r.evolveID, timeDuration = row.costTime };
            });
            On<NWEvolveParams>("NWEVOLVESKIP", s =>
            {
                Account a = Acc(s.accountID);
                NWAvatarPartsData part = Part(a, s.baseID);
                Check(part.equipState == NWAvatarPartsData.EquipState.EVOLVE);
                // The client's price: gems per whole minute left (sent back in costCoins).
                int gems = Math.Max(0, refs.globals.costGemsPerMinute * (int)(part.lockTillDate - Now()).TotalMinutes);
                Pay(a, 0, gems);
                part.equipState = NWAvatarPartsData.EquipState.AVAILABLE;
                part.lockTillDate = Now();
                return new NWEvolveReply { costCoins = gems };
            });
            // A crafting set has no members to combine: the reply says only that it was received.
            On<NWRefCraftingSetData>("NWCOMBINECRAFTINGITEMS", s => new NWRefCraftingSetData());
            On<NWGetGachaRewardSent>("NWGETGACHAREWARD", s =>
            {
                Account a = Acc(s.accountID);
                int coins = 0, gems = 0;
                if (s.gachaType == PurchaseType.GachaFree)
                    Check(a.data.dateLastGacha.Date != Now().Date);
                else if (s.gachaType == PurchaseType.GachaDaily)
                    coins = refs.globals.gachaDailyCoinCost;
                else if (s.gachaType == PurchaseType.GachaPremium || s.gachaType == PurchaseType.GachaEvent)
                    gems = refs.globals.gachaPremiumGemCost;
                else
                    Check(s.gachaType == PurchaseType.GachaTutorial, ErrorCode.ERROR_ARGUMENTS);
                Pay(a, coins, gems);
                if (s.gachaType == PurchaseType.GachaFree)
                    a.data.dateLastGacha = Now();
                // the walkthrough's free draw ends its first chance (step 2), which the client counts on without a save
                else if (s.gachaType == PurchaseType.GachaTutorial)
                    a.data.tutorialProgress = Math.Max(a.data.tutorialProgress, 3);
                return new NWGetGachaRewardReply { costCoin = coins, costGem = gems, reward = Loot(a, Pick(refs.gachaLoot)) };
            });
            On<NWPlayerData>(ServerConnSettings.NWAwardLoginItem, s =>
            {
                Account a = Acc(s._id);
                Check(a.data.dateLastLoginBonus.Date < Now().Date);
                a.data.dateLastLoginBonus = Now();
                // The day's reward is picked by countLogin, the day the client lights (its box countLogin - 1).
                return Loot(a, refs.loginBonusLoot[(int)(a.data.countLogin % refs.loginBonusLoot.Count)]);
            });
            // The claim names only the item: its owner is whoever holds it.
            On<NWInvItemBase>("NWCLAIMGIFTITEM", s =>
            {
                NWInvItemBase item = Item(Owner(s._id), s._id);
                Check(!item.claimed && item.claimBy >= Now());
                item.claimed = true;
                item.claimBy = Now();
                return new ReplyBase();
            });
            On<NWCheckGiftParam>("NWCHECKNEWGIFTS", s =>
            {
                Account a = Acc(s.accountID);
                return new NWGiftItemCheck { totalCount = NewGifts(a.inv.avatarParts, s.lastAvatarPart).Count + NewGifts(a.inv.boosts, s.lastBoostItem).Count };
            });
            On<NWCheckGiftParam>("NWGETNEWGIFTS", s =>
            {
                Account a = Acc(s.accountID);
                NWInvAllItems parts = new NWInvAllItems { avatarParts = NewGifts(a.inv.avatarParts, s.lastAvatarPart) };
                NWInvAllItems boosts = new NWInvAllItems { boosts = NewGifts(a.inv.boosts, s.lastBoostItem) };
                return new NWGiftItemList { newAvatarParts = parts, newBoostItems = boosts, totalCount = parts.avatarParts.Count + boosts.boosts.Count };
            });
            On<NWPushTokenData>("NWREGISTERPUSHTOKEN", s =>
            {
                Account a = accounts.Values.FirstOrDefault(x => x.data.mobileIDs.Contains(s.mobileID));
                Check(a != null && !string.IsNullOrEmpty(s.pushToken), ErrorCode.ERROR_ARGUMENTS);
                who = a.data.name;
                return new NWGenericReply { message = "token registered" };
            });
            On<NWPingParams>(ServerConnSettings.NWPing, s => new NWGenericReply { message = "pong" });
            // Uploads land in the file store, where the client reads them back.
            On<NWSetProfilePicParams>("NWSETPROFILEPIC", s => Store("profilepics", Acc(s.accountID).data._id.ToString(), s.compressedPicData));
            On<NWSetGhostParams>("NWSETGHOST", s => Store("replays", Acc(s.accountID).data._id.ToString() + s.challengeID, s.compressedReplayData));
        }

        private Account NewAccount(string mobileID)
        {
            Account a = new Account { data = JsonMapper.ToObject<NWPlayerData>(JsonMapper.ToJson(refs.newPlayer)) };
            a.data._id = ObjectId.GenerateNewId();
            a.data.name = refs.newPlayer.name + (accounts.Count + 1 - refs.seedPlayers.Count);
            a.data.mobileIDs = new List<string> { mobileID };
            a.data.countXPToNextLevel = (uint)refs.playerLevels.data[a.data.countLevel].xp;
            accounts.Add(a.data._id, a);
            foreach (NWAcquireItemData start in refs.newPlayerItems)
            {
                NWInvItemBase item = Give(a, start.itemRefID, start.itemType, start.levelOrCount, true);
                if (item is NWAvatarPartsData)
                    a.data.equippedAvatarItems[(int)((NWRefAvatarPartData)Ref(start.itemRefID, start.itemType)).slot] = item._id;
            }
            return a;
        }

        // Another player's data as others see it: no session or device ids.
        private static NWPlayerData Public(Account a)
        {
            NWPlayerData copy = JsonMapper.ToObject<NWPlayerData>(JsonMapper.ToJson(a.data));
            copy.sessionID = null;
            copy.mobileIDs.Clear();
            return copy;
        }

        // Charges a purchase as the client does: Coins pays costCoin, Cash pays costGem, crafting
        // items and rewards nothing; avatar parts need free inventory slots.
        private void Buy(Account a, List<NWAcquireItemData> items)
        {
            int coins = 0, gems = 0;
            foreach (NWAcquireItemData d in items)
            {
                NWRefItemBase r = Ref(d.itemRefID, d.itemType);
                Check(d.levelOrCount > 0, ErrorCode.ERROR_ARGUMENTS);
                if (d.itemType != ItemType.Crafting && d.purchase == PurchaseType.Coins)
                    coins += r.costCoin;
                else if (d.itemType != ItemType.Crafting && d.purchase == PurchaseType.Cash)
                    gems += r.costGem;
            }
            int parts = items.Count(d => d.itemType == ItemType.AvatarPart);
            Check(parts == 0 || a.inv.avatarParts.Count(p => p.claimed) + parts <= a.data.inventorySlots);
            Pay(a, coins, gems);
        }

        private NWRefMoneyPurchaseData Money(ObjectId id)
        {
            NWRefMoneyPurchaseData money = refs.purchasables.money.Find(r => r._id == id);
            Check(money != null, ErrorCode.ERROR_ARGUMENTS);
            return money;
        }

        // The store's paid orders, by receipt: the billing stand-in answers unpaid, so there are none.
        private readonly HashSet<string> paidReceipts = new HashSet<string>();

        private Account Receipt(ObjectId accountID, string receipt)
        {
            Account a = Acc(accountID);
            Check(!string.IsNullOrEmpty(receipt), ErrorCode.ERROR_ARGUMENTS);
            Check(paidReceipts.Remove(receipt));
            return a;
        }

        private static NWRefMoneyPurchaseData Credit(Account a, NWRefMoneyPurchaseData money)
        {
            if (money.isCoinPurchase)
                a.data.countCoins += money.gainMoney;
            else
                a.data.countGems += money.gainMoney;
            return money;
        }

        private static NWAvatarPartsData Part(Account a, ObjectId id)
        {
            NWAvatarPartsData part = Item(a, id) as NWAvatarPartsData;
            Check(part != null, ErrorCode.ERROR_ARGUMENTS);
            return part;
        }

        private NWRefEnhanceData Enhance(int rarity, int level)
        {
            return refs.items.enhance.Find(e => e.rarity == rarity && e.level == level);
        }

        private Account Owner(ObjectId itemID)
        {
            Account owner = accounts.Values.FirstOrDefault(x => x.inv.avatarParts.Exists(i => i._id == itemID)
                || x.inv.boosts.Exists(i => i._id == itemID) || x.inv.craftingItems.Exists(i => i._id == itemID));
            Check(owner != null, ErrorCode.ERROR_ARGUMENTS);
            return Acc(owner.data._id);
        }

        // Unclaimed items that came after the newest one the client holds.
        private static List<T> NewGifts<T>(List<T> items, DateTime after) where T : NWInvItemBase
        {
            return items.Where(i => !i.claimed && i.repliedAt > after).ToList();
        }

        private ReplyBase Store(string bucket, string key, byte[] data)
        {
            Check(data != null && data.Length > 0, ErrorCode.ERROR_ARGUMENTS);
            Directory.CreateDirectory(Path.Combine(filesDir, bucket));
            File.WriteAllBytes(Path.Combine(filesDir, bucket, key), data);
            return new NWGenericReply { message = bucket + "/" + key };
        }
    }
}
