using System;
using System.Collections.Generic;
using System.IO;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;
using UnityEngine;
using Xunit;

namespace NinjaWarrior.Tests
{
    // The platform services of the start, and the requests that the code holds but no screen sends.
    public class PlatformTests
    {
        [Fact]
        public void TheDevicesPushTokenIsRegisteredOnStart()
        {
            using (Game game = new Game())
            {
                game.Play("wait 10", "quit");

                Assert.Contains("NWREGISTERPUSHTOKEN Ninja1 SUCCESS", game.ServerLog);
                // Bark's event for it spans several RSA blocks: device id and token.
                Assert.Matches(@"BARK REGISTER,PUSH,OUT,\w+,APA91b\w+ Ninja1", game.ServerLog);
            }
        }

        [Fact]
        public void BarksEventsReachTheEventHostReadable()
        {
            using (Game game = new Game())
            {
                game.Play("wait 5", "quit");

                Assert.Contains("BARK PLAYER,LOGIN,OK Ninja1", game.ServerLog);
                Assert.Contains("BARK SESSION,BEGIN Ninja1", game.ServerLog);
            }
        }

        [Fact]
        public void AServerOfAnotherVersionStopsTheStartWithTheVersionDialog()
        {
            using (Game game = new Game(serverVersion: "2.0.0"))
            {
                string shown = game.Play("wait 6", "alert OK", "wait 2", "screen", "quit");

                Assert.Contains("[alert] Error: Your client is out of date.", shown);
                Assert.Contains("[web view] https://play.google.com/store/apps/details", shown);
                Assert.DoesNotContain("NWGETSERVERTIME", game.ServerLog);
                Assert.DoesNotContain("top_bar/lbl_player_firstname", shown);
            }
        }

        // No screen sends these: the game's own request classes are driven in-process, through the
        // engine stand-in's frames, against the server.
        [Fact]
        public void TheRequestsNoScreenSendsChangeTheServersState()
        {
            using (Game game = new Game())
            {
                EngineHost.PersistentDataPath = Path.Combine(game.Dir, "device");
                Scenes.Register("127.0.0.1", null);
                EngineHost.LoadFirstScene();
                Until(() => MainMenu.loadFinished, 30);
                NWPlayerData me = Globals.Player.Data;
                NWRefAllPurchasableItems refs = Globals.PurchasableItemRefs;
                int slots = me.inventorySlots;

                // The one-hour shield costs 500 coins.
                NWActivateShield shield = new NWActivateShield();
                shield.Send(me._id, refs.shields[1]);
                Until(() => shield.shieldActivated);
                Assert.Equal(500, me.countCoins);
                Assert.True(me.dateShieldOver > DateTime.UtcNow.AddMinutes(59));

                // Five slots for 10 gems.
                NWPurchaseInvSlots buySlots = new NWPurchaseInvSlots();
                buySlots.Send(me._id, refs.invSlots[0]);
                Until(() => buySlots.slotsPurchased);
                Assert.Equal(slots + 5, me.inventorySlots);
                Assert.Equal(40, me.countGems);

                // A coin pouch: 1,000 coins for 5 gems.
                NWPurchaseMoney pouch = new NWPurchaseMoney();
                pouch.Send(me._id, refs.money[0]);
                Until(() => pouch.moneyPurchased);
                Assert.Equal(1500, me.countCoins);
                Assert.Equal(35, me.countGems);

                // The billing stand-in is unpaid: no receipt is one the store was paid for.
                NWValidateReceipt receipt = new NWValidateReceipt();
                receipt.Send("receipt-1", refs.money[2]._id);
                NWValidateGoogleReceipt google = new NWValidateGoogleReceipt();
                google.Send("{\"orderId\":\"1\"}", "signature", refs.money[2]._id);
                NWValidateAmazonReceipt amazon = new NWValidateAmazonReceipt();
                amazon.Send("receipt-2", refs.money[2]._id);
                Until(() => receipt.validateReceiptDone && google.validateReceiptDone && amazon.validateReceiptDone);
                Assert.False(receipt.receiptValidated || google.receiptValidated || amazon.receiptValidated);

                NWPing ping = new NWPing();
                ping.Send();
                NWCombineCraftingItems combine = new NWCombineCraftingItems();
                combine.Send(new NWRefCraftingSetData());
                NWGetCraftingSetRef sets = new NWGetCraftingSetRef();
                sets.Send();
                Until(() => NWPing.IsComplete && combine.replyReceived && sets.replyReceived);
                Assert.Contains("NWPING - SUCCESS", game.ServerLog);
                Assert.Contains("NWCOMBINECRAFTINGITEMS - SUCCESS", game.ServerLog);
                Assert.Contains("NWGETCRAFTINGSETREF - SUCCESS", game.ServerLog);

                // The picture lands in the file store's profile pictures, a PNG.
                new NWSetProfilePic().Send();
                string pic = Path.Combine(game.Dir, "files", "profilepics", me._id.ToString());
                Until(() => File.Exists(pic) && game.ServerLog.Contains("NWSETPROFILEPIC Ninja1 SUCCESS"));
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(pic)[..4]);

                // A Game Center friend: another device's player, found by its id.
                LogIn("gc-friend");
                LogIn(me.mobileIDs[0]);
                NWConnectFriendsGC connect = new NWConnectFriendsGC();
                connect.Send(new List<string> { "gc-friend" });
                Until(() => connect.Reply);
                Assert.Contains(Globals.Player.Data.friendList, f => f.userName == "Ninja2");

                // A new login reads the server's state: what the client counted is what it keeps.
                LogIn(me.mobileIDs[0]);
                NWPlayerData kept = Globals.Player.Data;
                Assert.Equal(1500, kept.countCoins);
                Assert.Equal(35, kept.countGems);
                Assert.Equal(slots + 5, kept.inventorySlots);
                Assert.True(kept.dateShieldOver > DateTime.UtcNow.AddMinutes(59));
            }
        }

        private static void LogIn(string mobileID)
        {
            new NWLogin().Send(mobileID);
            Until(() => NWLogin.OK);
        }

        // Steps the game's frames until done, for at most that many seconds.
        private static void Until(Func<bool> done, float seconds = 5)
        {
            for (float t = 0; t < seconds && !done(); t += 0.1f)
                EngineHost.Run(0.1f);
            Assert.True(done());
        }
    }
}
