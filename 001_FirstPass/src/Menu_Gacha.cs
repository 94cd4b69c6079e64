/*
 * Runs a nine-cell gacha pick. When a caller sets selected to a cell index, Update rolls a reward
 * for every cell and writes each result's name on that cell's label. It grants only the selected
 * cell's item through the inventory, logs analytics events, returns to the home menu and clears
 * the selection. Both the reward category and the rarity come from percentage tables, walked
 * cumulatively against a roll from Next(100). SetGachaType chooses which tables and purchase type
 * apply. Start checks that each table sums to 100 and caches the buttons; Initialize, Enter and
 * Exit toggle the widgets, and Exit also stamps the time of the last gacha.
 */
using MongoDB.Bson;
using NinjaWarriorClassLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using Ixnonex.NinjaWarrior;

public class Menu_Gacha : Menu_Base
{
    public enum GachaType
    {
        Free,
        Premium,
        Special
    }

    /// <summary>
    /// A single static generator is shared by every roll in every instance.
    /// </summary>
    private static readonly System.Random random = new System.Random();

    private GachaButton[] buttons;

    /// <summary>
    /// Defaults to Free, the enum's first value, until SetGachaType is called.
    /// </summary>
    private Menu_Gacha.GachaType type;
    /// <summary>
    /// These are category chances in percent. With the initial values, Free and Premium have 0 for
    /// avatar parts, 100 for boosts and 0 for coins, so they always land on boosts. Special has 100
    /// for avatar parts, so it always lands on them.
    /// </summary>
    private float chanceAvatarPart;
    private float chanceCoins;
    private float chanceCraftingSpec;
    private float chanceBoostSpec;
    private float chanceCoinsSpec;
    private float chanceBoost = 100f;
    private float chanceAvatarPartSpec = 100f;

    /// <summary>
    /// Each array is indexed by rarity. The free table gives rarity 0 at 50%, 1 at 35% and 2 at
    /// 15%. The other table gives rarity 2 at 70%, 3 at 25% and 4 at 5%.
    /// </summary>
    private float[] chanceRarityFree = new float[] { 50f, 35f, 15f, 0, 0, 0 };
    private float[] chanceRarityNotFree = new float[] { 0f, 0f, 70f, 25f, 5f, 0 };

    /// <summary>
    /// -1 means no pick is pending; it is public so a button can set the chosen cell.
    /// </summary>
    public int selected = -1;

    void Start()
    {
        // These exact float comparisons only log an error; play continues with the tables as they
        // are.
        if (this.chanceAvatarPart + this.chanceBoost + this.chanceCoins != 100f)
        {
            IxnonexDebug.LogError("Non-Special Gacha reward type chance values do not add up to 100!");
        }

        if (this.chanceAvatarPartSpec + this.chanceBoostSpec + this.chanceCoinsSpec + this.chanceCraftingSpec != 100f)
        {
            IxnonexDebug.LogError("Special Gacha reward type chance values do not add up to 100!");
        }

        float sumFree = 0;
        foreach (float f in chanceRarityFree)
        {
            sumFree += f;
        }

        if (sumFree != 100f)
        {
            IxnonexDebug.LogError("Free Gacha rarity chance values do not add up to 100!");
        }

        float sumNotFree = 0;
        foreach (float f in chanceRarityNotFree)
        {
            sumNotFree += f;
        }

        if (sumNotFree != 100f)
        {
            IxnonexDebug.LogError("Non-Free Gacha rarity chance values do not add up to 100!");
        }

        // The first nine children must each carry a GachaButton; GetChild throws if there are
        // fewer than nine children.
        this.buttons = new GachaButton[9];
        for (int i = 0; i < this.buttons.Length; i++)
        {
            this.buttons[i] = base.transform.GetChild(i).GetComponent<GachaButton>();
        }
    }

    public override void Initialize()
    {
        UIUtils.SetUIWidgetRecursively(base.gameObject, false);
    }

    public override void Enter(string opParams)
    {
        UIUtils.SetUIWidgetRecursively(base.gameObject, true);
    }

    public override void Update()
    {
        // RewardItem runs once per pick, because selected is reset to -1 at the end of this block.
        if (this.selected != -1)
        {
            RewardItem();

            // flurry event
            if (type == GachaType.Free)
            {
                FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Completed_Free", false);
            }
            else if (type == GachaType.Premium)
            {
                FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Completed_Premium", false);
            }
            else if (type == GachaType.Special)
            {
                FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Completed_Special", false);
            }

            MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, string.Empty);
            // assign back to -1 to prevent this if block from running every frame
            this.selected = -1;
        }
    }

    public override void Exit()
    {
        MenuManager.Instance.ClearMenuHistory();
        MenuManager.Instance.ShowMenu(MenusToDisplay.HomeMenu, string.Empty);

        // The last gacha time is recorded in UTC when the menu is left.
        Ixnonex.NinjaWarrior.Globals.Player.Data.dateLastGacha = System.DateTime.UtcNow;
        UIUtils.SetUIWidgetRecursively(base.gameObject, false);
    }

    /// <summary>
    /// Every cell is rolled so all nine labels show a result, but only the cell whose index equals
    /// selected adds anything to the inventory.
    /// </summary>
    private void RewardItem()
    {
        System.Random randGen = random;
        int rarity = 0;
        for (int i = 0; i < this.buttons.Length; i++)
        {
            switch (type)
            {
                case GachaType.Free:

                    // Rarity is rolled again for each cell, so cells can show different tiers.
                    rarity = GetRandomRarity(this.chanceRarityFree);

                    // The roll is 0 to 99. Below chanceAvatarPart gives an avatar part; otherwise
                    // the avatar share is subtracted and the rest is tested against the boost
                    // share. For example, with 30 and 70, a roll of 45 becomes 15, which is below
                    // 70, so a boost. A roll that matches neither branch leaves that cell's label
                    // unchanged.
                    float randCell1 = randGen.Next(100);
                    if (randCell1 < this.chanceAvatarPart)
                    {
                        // Collects every reference avatar part with the rolled rarity. If none
                        // match, Next(0) returns 0 and indexing the empty list throws, so each
                        // rarity the table can yield needs at least one entry.
                        List<NWRefAvatarPartData> gachaList = new List<NWRefAvatarPartData>();
                        foreach (ObjectId id in InventoryManager.Inventory.avatarPartsRef.Keys)
                        {
                            if (InventoryManager.Inventory.avatarPartsRef[id].rarity == rarity)
                            {
                                gachaList.Add(InventoryManager.Inventory.avatarPartsRef[id]);
                            }
                        }
                        
                        // assign gacha result
                        NWRefAvatarPartData gachaResult = gachaList[randGen.Next(gachaList.Count)];
                        this.buttons[i].GetComponentInChildren<UILabel>().text = gachaResult.name;

                        // award item
                        if (i == this.selected)
                        {
                            // flurry event
                            FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Free_Reward_Avatar_Part_" + gachaResult._id, false);

                            // award real reward
                            InventoryManager.Inventory.AcquireItem(gachaResult._id, PurchaseType.GachaFree, 1, ItemType.AvatarPart);
                        }
                    }
                    // offset the chance at which this item can be picked by avatarPart
                    else if (randCell1 - this.chanceAvatarPart < this.chanceBoost)
                    {
                        // The same matching rule applies to boosts: an empty list for the rolled
                        // rarity makes the pick below throw.
                        List<NWRefBoostData> gachaList = new List<NWRefBoostData>();
                        foreach (ObjectId id in InventoryManager.Inventory.boostsRef.Keys)
                        {
                            if (InventoryManager.Inventory.boostsRef[id].rarity == rarity)
                            {
                                gachaList.Add(InventoryManager.Inventory.boostsRef[id]);
                            }
                        }
                        
                        // assign gacha result
                        NWRefBoostData gachaResult = gachaList[randGen.Next(gachaList.Count)];
                        this.buttons[i].GetComponentInChildren<UILabel>().text = gachaResult.name;

                        // award item
                        if (i == this.selected)
                        {
                            // flurry event
                            FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Free_Reward_Boost_" + gachaResult._id, false);

                            // award real reward
                            InventoryManager.Inventory.AcquireItem(gachaResult._id, PurchaseType.GachaFree, 1, ItemType.Boost);
                        }
                    }
                    break;
                case GachaType.Premium:

                    rarity = GetRandomRarity(this.chanceRarityNotFree);

                    // This event is sent once per cell, so nine times for each premium pick.
                    Partytrack.sendEvent("premium_chance");

                    float randCell2 = randGen.Next(100);
                    if (randCell2 < this.chanceAvatarPart)
                    {
                        List<NWRefAvatarPartData> gachaList = new List<NWRefAvatarPartData>();
                        foreach (ObjectId id in InventoryManager.Inventory.avatarPartsRef.Keys)
                        {
                            if (InventoryManager.Inventory.avatarPartsRef[id].rarity == rarity)
                            {
                                gachaList.Add(InventoryManager.Inventory.avatarPartsRef[id]);
                            }
                        }
                        
                        // assign gacha result
                        NWRefAvatarPartData gachaResult = gachaList[randGen.Next(gachaList.Count)];
                        this.buttons[i].GetComponentInChildren<UILabel>().text = gachaResult.name;

                        // award item
                        if (i == this.selected)
                        {
                            // flurry event
                            FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Premium_Reward_Avatar_Part_" + gachaResult._id, false);

                            // award real reward
                            InventoryManager.Inventory.AcquireItem(gachaResult._id, PurchaseType.GachaPremium, 1, ItemType.AvatarPart);
                        }
                    }
                    // offset the chance at which this item can be picked by avatarPart
                    else if (randCell2 - this.chanceAvatarPart < this.chanceBoost)
                    {
                        List<NWRefBoostData> gachaList = new List<NWRefBoostData>();
                        foreach (ObjectId id in InventoryManager.Inventory.boostsRef.Keys)
                        {
                            if (InventoryManager.Inventory.boostsRef[id].rarity == rarity)
                            {
                                gachaList.Add(InventoryManager.Inventory.boostsRef[id]);
                            }
                        }
                        
                        // assign gacha result
                        NWRefBoostData gachaResult = gachaList[randGen.Next(gachaList.Count)];
                        this.buttons[i].GetComponentInChildren<UILabel>().text = gachaResult.name;

                        // award item
                        if (i == this.selected)
                        {
                            // flurry event
                            FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Premium_Reward_Boost_" + gachaResult._id, false);

                            // award real reward
                            InventoryManager.Inventory.AcquireItem(gachaResult._id, PurchaseType.GachaPremium, 1, ItemType.Boost);
                        }
                    }
                    break;
                case GachaType.Special:

                    // Special uses the non-free rarity table but its own category chances, and
                    // grants under the GachaEvent purchase type.
                    rarity = GetRandomRarity(this.chanceRarityNotFree);

                    float randCell3 = randGen.Next(100);
                    if (randCell3 < this.chanceAvatarPartSpec)
                    {
                        List<NWRefAvatarPartData> gachaList = new List<NWRefAvatarPartData>();
                        foreach (ObjectId id in InventoryManager.Inventory.avatarPartsRef.Keys)
                        {
                            if (InventoryManager.Inventory.avatarPartsRef[id].rarity == rarity)
                            {
                                gachaList.Add(InventoryManager.Inventory.avatarPartsRef[id]);
                            }
                        }
                        
                        // assign gacha result
                        NWRefAvatarPartData gachaResult = gachaList[randGen.Next(gachaList.Count)];
                        this.buttons[i].GetComponentInChildren<UILabel>().text = gachaResult.name;

                        // award item
                        if (i == this.selected)
                        {
                            // flurry event
                            FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Special_Reward_Avatar_Part_" + gachaResult._id, false);

                            // award real reward
                            InventoryManager.Inventory.AcquireItem(gachaResult._id, PurchaseType.GachaEvent, 1, ItemType.AvatarPart);
                        }
                    }
                    // offset the chance at which this item can be picked by avatarPart
                    else if (randCell3 - this.chanceAvatarPartSpec < this.chanceBoostSpec)
                    {
                        List<NWRefBoostData> gachaList = new List<NWRefBoostData>();
                        foreach (ObjectId id in InventoryManager.Inventory.boostsRef.Keys)
                        {
                            if (InventoryManager.Inventory.boostsRef[id].rarity == rarity)
                            {
                                gachaList.Add(InventoryManager.Inventory.boostsRef[id]);
                            }
                        }
                        
                        // assign gacha result
                        NWRefBoostData gachaResult = gachaList[randGen.Next(gachaList.Count)];
                        this.buttons[i].GetComponentInChildren<UILabel>().text = gachaResult.name;

                        // award item
                        if (i == this.selected)
                        {
                            // flurry event
                            FlurryBinding.logEvent(Ixnonex.NinjaWarrior.Globals.Player.Data._id + "_Gacha_Special_Reward_Boost_" + gachaResult._id, false);

                            // award real reward
                            InventoryManager.Inventory.AcquireItem(gachaResult._id, PurchaseType.GachaEvent, 1, ItemType.Boost);
                        }
                    }
                    else if (randCell3 - this.chanceAvatarPartSpec - this.chanceBoostSpec > this.chanceCraftingSpec)
                    {
                        // Crafting items come only from the Special type, and this branch logs no
                        // analytics event when granting.
                        List<NWRefCraftingData> gachaList = new List<NWRefCraftingData>();
                        foreach (ObjectId id in InventoryManager.Inventory.craftingItemsRef.Keys)
                        {
                            if (InventoryManager.Inventory.craftingItemsRef[id].rarity == rarity)
                            {
                                gachaList.Add(InventoryManager.Inventory.craftingItemsRef[id]);
                            }
                        }
                        
                        // assign gacha result
                        NWRefCraftingData gachaResult = gachaList[randGen.Next(gachaList.Count)];
                        this.buttons[i].GetComponentInChildren<UILabel>().text = gachaResult.name;

                        // award item
                        if (i == this.selected)
                        {
                            // award real reward
                            InventoryManager.Inventory.AcquireItem(gachaResult._id, PurchaseType.GachaEvent, 1, ItemType.Crafting);
                        }
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Walks the table while subtracting each chance from the roll. With the free table, a roll of
    /// 60 fails 50, becomes 10 and is below 35, giving rarity 1. With the non-free table, a roll of
    /// 95 passes the two zeros, becomes 25 after 70, fails 25 and becomes 0, which is below 5,
    /// giving rarity 4.
    /// </summary>
    private int GetRandomRarity(float[] chances)
    {
        System.Random randGen = random;
        float rand = randGen.Next(100);
        int rarity = 0;

        // starts from minimum chance going up
        for (int i = 0; i < chances.Length; i++)
        {
            // if the number is lower than chance, this is the rarity
            if (rand < chances[i])
            {
                rarity = i;
                break;
            }
            // otherwise, subtract the number from number and try again with next one
            else
            {
                rand -= chances[i];
            }
        }

        // If the table sums to less than the roll, no index matches and rarity 0 is returned.
        return rarity;
    }

    /// <summary>
    /// This must be called before a cell is selected, because Update rolls with whatever type is
    /// set at that moment.
    /// </summary>
    public void SetGachaType(Menu_Gacha.GachaType gt)
    {
        this.type = gt;
    }
}
