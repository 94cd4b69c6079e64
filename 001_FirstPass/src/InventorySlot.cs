/*
 * Builds one inventory slot by instantiating a shared prefab from Resources and caching its child
 * labels and sprites, looked up by hierarchy path. The prefab is loaded into a static field on the
 * first construction and reused for every later slot. Each slot gets its own instance in slotGO,
 * and nothing here parents or destroys that instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventorySlot
{
	public const int starOffsetX = 15;

	/// <summary>
	/// Shared by every slot and kept loaded once the first constructor call fills it.
	/// </summary>
	static GameObject boostMenu = null;
	
	public int itemIndex;
	public GameObject slotGO;
	public UILabel lblName;
	public UILabel lblCountBoostNum;
	public UILabel lblCountBoostX;
	
	public UILabel lblLV;
	public UILabel lblLvlNum;
	
	public UISprite sprMedalBronze;
	public UISprite sprMedalSilver;
	public UISprite sprMedalGold;
	public UISprite sprMedalRibbon;
	
	public List<UISprite> sprStars;
	public UISprite genderSkinIcon;
	
	public UISprite loadingIcon;
	
	public GameObject selectedBox;

	public InventorySlot()
	{
		if (boostMenu == null)
		{
			boostMenu = (GameObject)Resources.Load("UI/NW_UI_CHOOSE_BOOST_BOOST");
		}
		
		this.slotGO = (GameObject)GameObject.Instantiate(boostMenu);
		// Each path must match the prefab hierarchy exactly; FindChild gives null for a missing
		// child, and the chained GetComponent call then fails.
		this.lblName = this.slotGO.transform.FindChild("btn_boost_box/lbl_boost_1").GetComponent<UILabel>();
		this.lblCountBoostNum = this.slotGO.transform.FindChild("btn_boost_box/lbl_CountBoost_#").GetComponent<UILabel>();
		this.lblCountBoostX = this.slotGO.transform.FindChild("btn_boost_box/lbl_CountBoost_x").GetComponent<UILabel>();
		
		this.lblLV = this.slotGO.transform.FindChild("btn_boost_box/lbl_Lv").GetComponent<UILabel>();
		this.lblLvlNum = this.slotGO.transform.FindChild("btn_boost_box/lbl_Lv_#").GetComponent<UILabel>();
		
		this.sprMedalBronze = this.slotGO.transform.FindChild("btn_boost_box/medals_for_boosts/spr_img_medal_bronze").GetComponent<UISprite>();
		this.sprMedalSilver = this.slotGO.transform.FindChild("btn_boost_box/medals_for_boosts/spr_img_medal_silver").GetComponent<UISprite>();
		this.sprMedalGold = this.slotGO.transform.FindChild("btn_boost_box/medals_for_boosts/spr_img_medal_gold").GetComponent<UISprite>();
		this.sprMedalRibbon = this.slotGO.transform.FindChild("btn_boost_box/medals_for_boosts/spr_img_ribbon").GetComponent<UISprite>();
		
		this.sprStars = new List<UISprite>();
		// With no argument, GetComponentsInChildren returns only active sprites, in hierarchy
		// order, and includes a sprite on the stars node itself.
		foreach (UISprite a in this.slotGO.transform.FindChild("btn_boost_box/rarity_stars_for_avatarparts").GetComponentsInChildren<UISprite>())
		{
			this.sprStars.Add(a);
		}
		this.genderSkinIcon = this.slotGO.transform.FindChild("btn_boost_box/spr_img_gender_skin").GetComponent<UISprite>();
		
		this.loadingIcon = this.slotGO.transform.FindChild("btn_boost_box/spr_img_boost_1").GetComponent<UISprite>();
		
		this.selectedBox = this.slotGO.transform.FindChild("btn_boost_box/spr_white_box_selected").gameObject;
	}
}
