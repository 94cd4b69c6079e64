// Stand-in game server: reference data, runs, leaderboards, opponents, loot, special competition, achievements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using NinjaWarriorClassLib.Achievements;
using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Sent;
using NinjaRequest = NinjaWarriorClassLib.Sent.NWGetNinjaPointEntryData.NinjaLeaderBoardRequest;

namespace GameServer
{
    internal partial class Game
    {
        private void RegisterPlay()
        {
            On<SentBase>("NWGETREFHASHES", s => new NWRefHashDataList(hashes));
            On<SentBase>("NWGETGLOBALS", s => refs.globals);
            On<SentBase>("NWGETITEMREFDATA", s => refs.items);
            On<SentBase>("NWGETCOLORREFS", s => refs.colors);
            On<SentBase>("NWGETTHEMEREFS", s => refs.themes);
            On<SentBase>("NWGETSPECIALCOMPREF", s => refs.specialComp);
            On<SentBase>("NWGETPLAYERLEVELREFS", s => refs.playerLevels);
            On<SentBase>("NWGETPURCHASABLEITEMREFS", s => refs.purchasables);
            On<SentBase>("NWGETCRAFTINGSETREF", s => new NWRefCraftingSetDataList());
            On<SentBase>("NWGETBANNERS", s => refs.banner ?? new ReplyBase { errorCode = ErrorCode.SUCCESS_NO_RESPONSE });
            // sentAt is the time of the client's copy: only what changed since comes back.
            On<SentBase>("NWGETACHIEVEMENTREFS", s => new NWUpdatedAchievements { updatedAchievements = refs.achievements.FindAll(x => x.lastUpdated > s.sentAt) });
            On<SentBase>("NWGETSERVERTIME", s => new NWServerTime { serverTime = Now() });
            On<SentBase>("NWGETSERVERVERSION", s => new NWServerVersion { serverVersion = refs.serverVersion });
            // The bundles are the file store's <platform>/<category>/<name>.<ext> files.
            On<NWAssetBundleHashParams>("NWGETASSETBUNDLEHASHES", s =>
            {
                string dir = Path.Combine(filesDir, s.platform);
                List<NWAssetBundleHashData> bundles = new List<NWAssetBundleHashData>();
                if (Directory.Exists(dir))
                    foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                        bundles.Add(new NWAssetBundleHashData
                        {
                            platform = s.platform,
                            category = Path.GetRelativePath(dir, Path.GetDirectoryName(file)).Replace('\\', '/'),
                            resourceName = Path.GetFileNameWithoutExtension(file),
                            crc = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant()
                        });
                return new NWAssetBundleHashList(bundles) { URL = filesURL };
            });
            On<NWAddLeaderboardEntryPracticeData>("NWADDLEADERBOARDENTRY", AddEntry);
            On<NWGetLeaderboardEntryData>("NWGETLEADERBOARDENTRIES", s =>
            {
                Account a = Acc(s.accountID);
                Check(s.count > 0, ErrorCode.ERROR_ARGUMENTS);
                IEnumerable<Entry> pool = entries.Where(e => e.data.challengeID == s.challengeID);
                if (s.rank == RankType.TimesDailyTop || s.rank == RankType.TimesDailyPersonal)
                    pool = pool.Where(e => e.at.Date == Now().Date);
                else if (s.rank == RankType.TimesFriendsPersonal)
                    pool = pool.Where(e => e.data.accountID == a.data._id || (a.friends.ContainsKey(e.data.accountID) && a.friends[e.data.accountID] == NWRelationshipData.RelationStatus.FRIENDS));
                else if (s.rank == RankType.TimesDojoPersonal)
                    pool = pool.Where(e => e.data.accountID == a.data._id || (DojoOf(a) != null && DojoOf(a).members.Contains(e.data.accountID)));
                List<Entry> sorted = pool.OrderBy(e => e.data.courseTime).ThenBy(e => e.at).ToList();
                bool top = s.rank == RankType.TimesDailyTop || s.rank == RankType.TimesGlobalTop || s.rank == RankType.PointsDojoGlobalTop || s.rank == RankType.PointsPlayerGlobalTop;
                int mine = top ? 0 : Math.Max(0, sorted.FindIndex(e => e.data.accountID == a.data._id));
                return new NWLeaderboardDisplayDataList { displayList = Around(sorted, mine, s.count).Select(e => Display(e, sorted.IndexOf(e) + 1)).ToList() };
            });
            On<SentBase>("NWGETPLAYERLEADERBOARDENTRIES", s =>
            {
                Account a = Acc(s.accountID);
                return new NWLeaderboardDisplayDataList { displayList = entries.Where(e => e.data.accountID == a.data._id).Select(e => Display(e, Ranked(e).data.courseRank)).ToList() };
            });
            On<NWGetNinjaPointEntryData>("NWGETNINJAPOINTLEADERBOARD", s =>
            {
                Account a = Acc(s.accountID);
                Check(s.displayCount > 0, ErrorCode.ERROR_ARGUMENTS);
                NWNinjaPointLeaderBoardEntryList reply = new NWNinjaPointLeaderBoardEntryList();
                if (s.requestType == NinjaRequest.GetDojoRanking || s.requestType == NinjaRequest.GetNearbyDojoRanking)
                {
                    List<Dojo> sorted = DojosByNinjaPoints();
                    int mine = s.requestType == NinjaRequest.GetDojoRanking ? 0 : Math.Max(0, sorted.IndexOf(DojoOf(a)));
                    reply.leaderboardList = Around(sorted, mine, s.displayCount).Select(d => new NWNinjaPointLeaderBoardEntry
                    {
                        _id = d.data._id, boardPosition = sorted.IndexOf(d) + 1, displayName = d.data.name, dojoDisplayName = d.data.name,
                        dojoIcon = d.data.imageURL, dojoMemberCount = d.members.Count, ninjaPoints = d.data.countNinjaPoints
                    }).ToList();
                }
                else
                {
                    List<Account> sorted = ByNinjaPoints();
                    DojosByNinjaPoints();
                    int mine = s.requestType == NinjaRequest.GetPlayerRanking ? 0 : sorted.IndexOf(a);
                    reply.leaderboardList = Around(sorted, mine, s.displayCount).Select(x => new NWNinjaPointLeaderBoardEntry
                    {
                        _id = x.data._id, boardPosition = sorted.IndexOf(x) + 1, displayName = x.data.name, dojoDisplayName = DojoOf(x) == null ? "" : DojoOf(x).data.name,
                        dojoIcon = DojoOf(x) == null ? "" : DojoOf(x).data.imageURL, dojoMemberCount = DojoOf(x) == null ? 0 : DojoOf(x).members.Count,
                        ninjaPoints = x.data.countNinjaPoints, playerLevel = x.data.countLevel
                    }).ToList();
                }
                return reply;
            });
            On<NWPlayerNinjaPointData>("NWGETSOLORANK", s =>
            {
                Account a = Acc(s._id);
                Dojo dojo = DojoOf(a);
                return new NWPlayerNinjaPointData
                {
                    _id = a.data._id,
                    dojoID = a.data.dojoID,
                    isInDojo = dojo != null,
                    rank = ByNinjaPoints().IndexOf(a) + 1,
                    playerDojoRank = dojo == null ? 0 : dojo.members.OrderByDescending(id => accounts[id].data.countNinjaPoints).ToList().IndexOf(a.data._id) + 1,
                    dojoRank = dojo == null ? 0 : DojosByNinjaPoints().IndexOf(dojo) + 1
                };
            });
            // Another player's best run on a single-player level, not ignored and not shielded: a player
            // not yet in the ignore list (the opponents seen) while one is left.
            On<NWOpponentRequestData>("NWGETRANDOMOPPONENT", s =>
            {
                Account a = Acc(s.playerData._id);
                List<NWIgnoreOpponentData> ignore = s.ignoreList == null ? new List<NWIgnoreOpponentData>() : s.ignoreList.ignoreOpponentDataList;
                HashSet<ObjectId> levels = new HashSet<ObjectId>(refs.themes.data.SelectMany(t => t.levels).Select(l => l.levelID));
                List<Entry> candidates = entries.FindAll(e => e.data.accountID != a.data._id && levels.Contains(e.data.challengeID)
                    && !Shielded(accounts[e.data.accountID]) && !ignore.Exists(i => i._id == e.data.accountID && i.challengeID == e.data.challengeID));
                Check(candidates.Count > 0);
                List<Entry> unseen = candidates.FindAll(e => !ignore.Exists(i => i._id == e.data.accountID));
                Pay(a, refs.randomOpponentCost, 0);
                return Opponent(Pick(unseen.Count > 0 ? unseen : candidates));
            });
            On<NWGetRetaliateOppSent>("NWGETRETALIATEOPPONENT", s =>
            {
                Acc(s.oppID);
                Entry entry = entries.Find(e => e.data.accountID == s.oppID && e.data.challengeID == s.challengeID);
                Check(entry != null);
                return Opponent(entry);
            });
            // Answering a battle message uses it up and drops the player's own shield.
            On<NWRetaliateData>(ServerConnSettings.NWRetaliate, s =>
            {
                Account a = Acc(s.accountID);
                NWWallMessage message = Wall(s.messageWallID).Find(m => m._id == s.messageID);
                Check(message != null && message.receiverID == a.data._id, ErrorCode.ERROR_ARGUMENTS);
                Check(message.type == WallMessageType.Battle && !message.hasRetaliated);
                message.hasRetaliated = true;
                a.data.dateShieldOver = Now();
                return new NWGenericReply { message = "retaliating" };
            });
            // A forfeit is a lost race, priced from the gear sent as the pause menu's confirm prices it.
            On<NWForfeitSent>("NWFORFEIT", s =>
            {
                Account a = Acc(s.accountID);
                a.data.tutorialProgress = Math.Max(a.data.tutorialProgress, s.tutorialStep);
                int loss = Math.Min(StatReward((Bonus(s.opponentEquippedBoostRefs, s.opponentEquippedParts) - Bonus(s.playerEquippedBoostRefs, s.playerEquippedParts)) * 100), a.data.countNinjaPoints);
                a.data.countNinjaPoints -= loss;
                Account o;
                if (accounts.TryGetValue(s.opponentID, out o))
                    Battle(a, o, loss, s.challengeID, s.isRetaliation);
                return new NWForfeitReply { npLoss = -loss };
            });
            On<SentBase>("NWJOINSPECIALCOMP", s =>
            {
                Account a = Acc(s.accountID);
                Check(!a.data.inSpecialComp);
                Pay(a, 0, refs.specialComp.specialCompGemBuyIn);
                a.data.inSpecialComp = true;
                return new NWGenericReply { message = "joined" };
            });
            On<NWPlayerData>("NWGETSPECIALCOMPDATA", s =>
            {
                Acc(s._id);
                return new NWSpecialCompData { specialCompParticipants = accounts.Values.Count(x => x.data.inSpecialComp) };
            });
            On<SentBase>("NWGETLOOTFOUND", s => new NWMidoriyamaLootDataList { data = Acc(s.accountID).loot });
            On<NWSaveMidoriyamaRewardsSent>("NWSAVEMIDORIYAMAREWARDS", SaveMidoriyama);
            On<SentBase>("NWGETPLAYERACHIEVEMENTS", s => new NWStoredAchievements { storedAchievements = Acc(s.accountID).achievements });
            On<NWSentAchievementsList>("NWSAVEPLAYERACHIEVEMENTS", s =>
            {
                Account a = Acc(s.accountID);
                Check(s.achievementList.TrueForAll(x => refs.achievements.Exists(r => r._id == x._id)), ErrorCode.ERROR_ARGUMENTS);
                foreach (NWSentAchievements sent in s.achievementList)
                {
                    a.achievements.RemoveAll(x => x._id == sent._id);
                    a.achievements.Add(sent);
                }
                return new ReplyBase();
            });
            // Pays the current tier's rewards, then moves to the next tier or completes.
            On<NWClaimAchievementParams>("NWCLAIMACHIEVEMENT", s =>
            {
                Account a = Acc(s.accountID);
                NWSentAchievements progress = a.achievements.Find(x => x._id == s.achievementID);
                Achievement achievement = refs.achievements.Find(x => x._id == s.achievementID);
                Check(progress != null && achievement != null && progress.currentTier < achievement.tiers.Count, ErrorCode.ERROR_ARGUMENTS);
                Check(progress.status == AchievementStatus.PendingClaim);
                AchievementTier tier = achievement.tiers[progress.currentTier];
                NWClaimedRewardReply reply = new NWClaimedRewardReply { achievementID = s.achievementID, claimedXP = tier.experience, claimedCoins = tier.coins, claimedGems = tier.gems };
                if (!string.IsNullOrEmpty(tier.rewardAvatarID))
                    reply.claimedAvatarPart = Give(a, ObjectId.Parse(tier.rewardAvatarID), ItemType.AvatarPart, 1, true)._id;
                if (!string.IsNullOrEmpty(tier.rewardBoostID))
                    reply.claimedBoost = Give(a, ObjectId.Parse(tier.rewardBoostID), ItemType.Boost, 1, true)._id;
                if (!string.IsNullOrEmpty(tier.rewardCraftingID))
                    reply.claimedCrafting = Give(a, ObjectId.Parse(tier.rewardCraftingID), ItemType.Crafting, 1, true)._id;
                a.data.countCoins += tier.coins;
                a.data.countGems += tier.gems;
                AddXp(a, tier.experience, new List<ObjectId>());
                if (progress.currentTier < achievement.tiers.Count - 1)
                {
                    progress.currentTier++;
                    progress.status = AchievementStatus.InProgress;
                }
                else
                    progress.status = AchievementStatus.Completed;
                return reply;
            });
        }

        // Keeps the player's best time per level and pays the run (times one plus its stars; a lost
        // race pays nothing). A race against another player's best (multiplayer mode) moves ninja
        // points by the stat gap as the random opponent screen prices it: the winner gains, the
        // loser pays, and a battle message on the opponent's wall tells them their side.
        private ReplyBase AddEntry(NWAddLeaderboardEntryPracticeData s)
        {
            NWLeaderboardEntryData run = s.leaderboardEntry;
            Account a = Acc(run.accountID);
            NWRefLevelData level = Level(run.challengeID);
            Check(level != null && run.courseTime > 0, ErrorCode.ERROR_ARGUMENTS);
            // A run carries the runner's tutorial step: the steps done only on the device are kept with it. A run at step 1 is
            // the walkthrough's first course, whose end the client counts on without a save: the next step is kept.
            a.data.tutorialProgress = Math.Max(a.data.tutorialProgress, s.tutorialStep == 1 ? 2 : s.tutorialStep);
            Check(!refs.themes.specialCompThemes.Exists(t => t.levels.Contains(level)) || a.data.inSpecialComp);
            bool versus = s.mode == Mode.Multiplayer && run.opponentID != ObjectId.Empty;
            Entry theirs = versus ? entries.Find(e => e.data.accountID == run.opponentID && e.data.challengeID == run.challengeID) : null;
            NWLeaderboardEntryData opponent = theirs == null ? new NWLeaderboardEntryData { courseTime = run.opponentCourseTime,
                equippedBoosts = run.opponentEquippedBoostRefs, equippedParts = run.opponentEquippedParts } : theirs.data;
            Entry best = entries.Find(e => e.data.accountID == a.data._id && e.data.challengeID == run.challengeID);
            NWRewardDataList reply = new NWRewardDataList { oldBestCourseTime = best == null ? -1 : best.data.courseTime };
            if (best == null || run.courseTime < best.data.courseTime)
            {
                if (best == null)
                    entries.Add(best = new Entry());
                best.data = Stamp(a, run);
                best.at = Now();
            }
            reply.courseRanking = Ranked(best).data.courseRank;
            // Equal to the millisecond is a win, as the result screen shows it.
            bool won = !versus || run.courseTime / TimeSpan.TicksPerMillisecond <= opponent.courseTime / TimeSpan.TicksPerMillisecond;
            int stars = level.targetTimes.Count(t => run.courseTime <= t);
            reply.rewards = refs.runRewards.Select(r => won ? r * (1 + stars) : 0).ToList();
            if (versus)
            {
                List<NWEquippedAvatarPart> mine = a.data.equippedAvatarItems.Select(id => a.inv.avatarParts.Find(p => p._id == id)).Where(p => p != null)
                    .Select(p => new NWEquippedAvatarPart { partRefId = p.refID, partLevel = p.levelOrCount }).ToList();
                double gap = (Bonus(run.equippedBoosts, mine) - Bonus(opponent.equippedBoosts, opponent.equippedParts)) * 100;
                reply.mpNPStatDiffReward = won ? StatReward(gap) : -Math.Min(StatReward(-gap), a.data.countNinjaPoints);
                if (won)
                    reply.mpNPTimeDiffReward = (int)((opponent.courseTime - run.courseTime) / TimeSpan.TicksPerSecond);
                Account o;
                if (accounts.TryGetValue(run.opponentID, out o))
                    Battle(a, o, won ? -Math.Min(reply.mpNPStatDiffReward, o.data.countNinjaPoints) : -reply.mpNPStatDiffReward, run.challengeID, run.isRetaliation);
            }
            a.data.countCoins += reply.rewards[0];
            a.data.countGems += reply.rewards[1];
            a.data.countNinjaPoints += reply.rewards[2] + reply.mpNPStatDiffReward + reply.mpNPTimeDiffReward;
            AddXp(a, reply.rewards[3], reply.levelUpRewardIDs);
            return reply;
        }

        // The opponent's side of a race: their points and a battle message on their wall.
        private void Battle(Account a, Account o, int theirChange, ObjectId challengeID, bool isRetaliation)
        {
            o.data.countNinjaPoints += theirChange;
            Wall(o.data._id).Add(new NWWallMessage
            {
                _id = ObjectId.GenerateNewId(), type = WallMessageType.Battle, senderID = a.data._id, receiverID = o.data._id,
                message = (theirChange > 0 ? "win|" : "lose|") + theirChange, oppID = a.data._id, challengeID = challengeID,
                dateSent = Now(), oppIsRetaliating = isRetaliation, oppDojoName = DojoOf(a) == null ? "" : DojoOf(a).data.name, oppDojoRank = a.data.dojoRank
            });
        }

        // As the random opponent screen adds it up: every stat value of each boost, and the five
        // stats of each part at its level.
        private double Bonus(List<ObjectId> boosts, List<NWEquippedAvatarPart> parts)
        {
            double bonus = 0;
            foreach (NWRefBoostData boost in (boosts ?? new List<ObjectId>()).Select(id => refs.items.boosts.Find(b => b._id == id)).Where(b => b != null))
                bonus += boost.statBoostValue.Sum();
            foreach (NWEquippedAvatarPart part in parts ?? new List<NWEquippedAvatarPart>())
            {
                NWRefAvatarPartData r = refs.items.avatarParts.Find(p => p._id == part.partRefId);
                if (r != null)
                    bonus += r.dexterity[part.partLevel - 1] + r.endurance[part.partLevel - 1] + r.jump[part.partLevel - 1] + r.speed[part.partLevel - 1] + r.strength[part.partLevel - 1];
            }
            return bonus;
        }

        // The reward of the first stat-gap step at or above the gap, else of the last step.
        private int StatReward(double gap)
        {
            int step = refs.globals.mpNPStatDiff.FindIndex(d => gap <= d);
            return (int)refs.globals.mpNPStatDiffReward[step < 0 ? refs.globals.mpNPStatDiffReward.Count - 1 : step];
        }

        // A run carries the runner's look as it is now.
        private static NWLeaderboardEntryData Stamp(Account a, NWLeaderboardEntryData run)
        {
            run.isFemale = a.data.isFemale;
            run.avatarSkinColor = a.data.skinColor;
            run.equippedParts = a.data.equippedAvatarItems.Where(id => id != ObjectId.Empty).Select(id =>
            {
                NWAvatarPartsData part = a.inv.avatarParts.Find(p => p._id == id);
                return new NWEquippedAvatarPart { partRefId = part == null ? id : part.refID, partLevel = part == null ? 1 : part.levelOrCount };
            }).ToList();
            return run;
        }

        // New coin and loot-box spots found since the level's lockout began pay coins and boxes.
        private ReplyBase SaveMidoriyama(NWSaveMidoriyamaRewardsSent s)
        {
            Account a = Acc(s.accountID);
            NWRefLevelData level = Level(s.levelID);
            Check(level != null && level.midoriyama, ErrorCode.ERROR_ARGUMENTS);
            NWMidoriyamaLootData found = a.loot.Find(l => l.levelID == s.levelID);
            if (found == null)
                a.loot.Add(found = new NWMidoriyamaLootData { levelID = s.levelID });
            else if (Now() - found.timeLastPlayed >= new TimeSpan(refs.globals.midoriyamaLockOutTime))
            {
                found.coinPosIDsFound.Clear();
                found.itemPosIDsFound.Clear();
            }
            // A spot's id is the hash of its place (LootManager.GenerateLootID); a level has only so many.
            List<int> coins = (s.coinPosIDsFound ?? new List<int>()).Distinct().Where(p => !found.coinPosIDsFound.Contains(p)).Take(level.totalCoinPickups - found.coinPosIDsFound.Count).ToList();
            List<int> boxes = (s.itemPosIDsFound ?? new List<int>()).Distinct().Where(p => !found.itemPosIDsFound.Contains(p)).Take(level.totalLootBoxes - found.itemPosIDsFound.Count).ToList();
            found.coinPosIDsFound.AddRange(coins);
            found.itemPosIDsFound.AddRange(boxes);
            found.timeLastPlayed = Now();
            NWSaveMidoriyamaRewardsReply reply = new NWSaveMidoriyamaRewardsReply { coinPickupValue = coins.Count * refs.midoriyamaCoinValue, xp = refs.midoriyamaXP };
            reply.lootChests = boxes.Select(b => Loot(a, Pick(refs.lootBoxLoot))).ToList();
            a.data.countCoins += reply.coinPickupValue;
            AddXp(a, reply.xp, new List<ObjectId>());
            return reply;
        }

        private NWRefLevelData Level(ObjectId id)
        {
            return refs.themes.data.Concat(refs.themes.specialCompThemes).SelectMany(t => t.levels).FirstOrDefault(l => l.levelID == id);
        }

        // Sets the entry's rank among all times on its level.
        private Entry Ranked(Entry entry)
        {
            entry.data.courseRank = entries.Where(e => e.data.challengeID == entry.data.challengeID)
                .OrderBy(e => e.data.courseTime).ThenBy(e => e.at).ToList().IndexOf(entry) + 1;
            return entry;
        }

        private NWLeaderboardDisplayData Display(Entry entry, int rank)
        {
            return new NWLeaderboardDisplayData { rank = rank, username = accounts[entry.data.accountID].data.name, leaderboardData = entry.data };
        }

        private static bool Shielded(Account a)
        {
            return a.data.dateShieldOver > Now();
        }

        private NWRandomOpponent Opponent(Entry entry)
        {
            Account o = accounts[entry.data.accountID];
            Dojo dojo = DojoOf(o);
            return new NWRandomOpponent
            {
                _id = o.data._id, oppName = o.data.name, oppLevel = o.data.countLevel, oppLevelRank = Ranked(entry).data.courseRank, oppNinjaPoints = o.data.countNinjaPoints,
                oppDojoName = dojo == null ? "" : dojo.data.name, oppDojoIcon = dojo == null ? "" : dojo.data.imageURL, dojoRank = o.data.dojoRank,
                isShielded = Shielded(o), oppStageData = entry.data
            };
        }
    }
}
