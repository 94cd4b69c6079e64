using UnityEngine;

/// <summary>
/// Plain class, not a MonoBehaviour, so it gets no Unity lifecycle. All references are resolved
/// once in the constructor and never refreshed, so renaming or moving any named child in the menu
/// prefab breaks them.
/// </summary>
public class SharedInventoryUI {
	
	//this class is used to allow all the common UI Stuff to be easily shared between the inventory screen and the boost screen.
	
	public Transform invMenuBase; //the base of the menu hierarchy
	public Transform invMenuLeftBox; //the base of left box hierarchy
	public UILabel menuHeader; // the header of the menu ("Boosts" / "Customize")
	public UILabel menuSubHeader; // the subheader of the menu ("Basic", "Hair", "Face", etc.)
	public GameObject inventoryHeader; //this holds the little blue bar with menu info
	public GameObject slotLabelParent; //holds the blue bar label

	/// <summary>
	/// Sizes must match the indices filled in the constructor (0-6). The order follows the a_ to g_
	/// prefixes of the tab names, so an index is the tab's position.
	/// </summary>
	public GameObject[] avatarFilters = new GameObject[7]; //holds all the possible subfilters for avatars
	/// <summary>
	/// Filled at indices 0-5 in the same a_ to f_ order as the boost tabs.
	/// </summary>
	public GameObject[] boostFilters = new GameObject[6]; //holds all the possible subfilters for boosts
	/// <summary>
	/// Filled at indices 0-3 in the same a_ to d_ order as the customize tabs.
	/// </summary>
	public GameObject[] customizeFilters = new GameObject[4]; //holds all the possile subfilters for customize
	
	public UILabel slotLabel; // the label that shows what slot is currently shown in the corner ("1/8")
	public PlayerBarGraph barGraph;
	/// <summary>
	/// Index i holds the sprite under chooseBoostCircles[i], so both arrays must keep length 3 to
	/// match the constructor loop.
	/// </summary>
	public UISprite[] chooseBoostCircleSprites = new UISprite[3]; // the 3 sprites on the UI that display boost circles
	public GameObject[] chooseBoostCircles = new GameObject[3]; //the 3 buttons that hold those sprites
	public GameObject mainMenuTabs; //parent object of the main filter buttons
	public GameObject subFilterTabs; //parent object of the subfilter buttons from the currently active main filter
	public InvMainFilterBtn avatarMainTab; //avatar button script
	public InvMainFilterBtn boostMainTab; //boost button script
	public InvMainFilterBtn customizeMainTab; //customize button script
	public GameObject bigButton; //big red button (main button)
	public UILabel bigButtonLblTop; //top label of big red button
	public UILabel bigButtonLblMid; //middle label of big red button
	public UILabel bigButtonLblBottom; //bottom label of big red button 
	public GameObject smallButtonL; //small red button used on avatar tab (left)
	public UILabel smallButtonLLabel; //label of above button
	public GameObject smallButtonR; //small red button used on avatar tab (right)
	public UILabel smallButtonRLabel; //label of above button
	public GameObject smallButtonW; //small white button used on FILTER SCREEN
	public UILabel smallButtonWLabel; //label of above button
	public GameObject buttonBackground; // the black rectangle background used to back big red label
	public GameObject avatarBackdrop; // the backdrop of the visual item box (usually the same as the item menu backdrop below the box on level start UI)
	public Transform topLeftBackdrop; // the transform that the mirror camera is centered over (top left corner)
	public Transform bottomRightBackdrop; // the transform that the mirror camera is opposite over (bottom right corner)
	public ItemMenuBox evolveItemBox; // the script that controls the behavior of the item box (displays the current item and what it could evolve into)
	public GameObject evolveArrow; //gameobject that holds the arrow that shows between items on the item box
	public GameObject enhanceXPBar; //parent object of the XP bar that displays for boost enhancements
	public UIFilledSprite currentXPBar; //the bar showing how much XP the item currently has
	public UIFilledSprite updatedXPBar; //the bar showing how much XP will be gained if player presses enhance boost
	public UILabel gainedXPLabel; //the label showing how much XP will be gained if player presses enhance boost
	public GameObject evolveTimer; //parent object of timer that shows up if evolving an item will take a long time (like a harvest time or something)
	public UILabel evolveTimerLbl; //label of above item
	public GameObject loadingIcon; //the icon that is displayed while the game is waiting on server to mark inventory as dirty and reorder
	public ItemMenuCycler menuCycler; //script that holds the slotted items / inventory items cycler menu
	public GameObject ninjaPointParent; //parent object of ninja points on item menu
	public UILabel winNinjaPointLabel; //label showing how many ninja points will be won if player wins in current level (0 if not in a level)
	public UILabel loseNinjaPointLabel; //label showing how many ninja points will be lost if player loses in current level (0 if not in a level)
	public GameObject stageInfoParent; //parent object of level information on menu (in top right of bar)
	public UILabel levelSelectedLabel; //label showing what level the player is choosing
	public UISprite themeSelectedSprite; //sprite showing what theme the player is choosing for the levelSelectedLabel level

	
	/// <summary>
	/// Every lookup here chains straight into .gameObject or GetComponent. A missing child makes
	/// FindChild return null and the constructor throws partway, leaving later fields unset. A
	/// missing component only yields a null field that fails later, when used.
	/// </summary>
	public SharedInventoryUI ( GameObject menuBase ) {
		// These two roots must resolve first, because every later lookup starts from one of them.
		invMenuBase = menuBase.transform.FindChild( "NW_UI_ITEM_MENU_BASE" );
		invMenuLeftBox = menuBase.transform.FindChild( "NW_UI_ITEM_MENU_LEFT_BOX" );
		
		// Paths with '/' walk several hierarchy levels in one call. Each segment must match a
		// child name exactly.
		inventoryHeader = invMenuBase.FindChild( "top_bar/header/inventory_header" ).gameObject;
		menuHeader = invMenuBase.FindChild( "top_bar/header/lbl_title" ).GetComponent<UILabel>();
		menuSubHeader = invMenuBase.FindChild( "top_bar/header/inventory_header/lbl_subtitle" ).GetComponent<UILabel>();
		slotLabelParent = invMenuBase.FindChild( "top_bar/header/inventory_header/prnt_slot" ).gameObject;
		// This depends on slotLabelParent being assigned on the previous line.
		slotLabel = slotLabelParent.transform.FindChild( "lbl_slot_num" ).GetComponent<UILabel>();
		
		barGraph = invMenuLeftBox.FindChild( "left_box/NW_UI_STATS_BARS" ).GetComponent<PlayerBarGraph>();
		
		// invMenuBase is already a Transform, so .transform returns the same object here and in
		// the lookups below.
		mainMenuTabs = invMenuBase.transform.FindChild( "top_bar/top_tabs" ).gameObject;
		avatarMainTab = mainMenuTabs.transform.FindChild( "btn_avatarpart" ).GetComponent<InvMainFilterBtn>();
		boostMainTab = mainMenuTabs.transform.FindChild( "btn_boost" ).GetComponent<InvMainFilterBtn>();
		customizeMainTab = mainMenuTabs.transform.FindChild( "btn_customize" ).GetComponent<InvMainFilterBtn>();
		// Each tab is looked up by its exact name. Adding a tab means growing the array and adding
		// a line here.
		avatarFilters[0] = invMenuBase.transform.FindChild( "top_bar/tabs_avatar_part/btn_a_all" ).gameObject;
		avatarFilters[1] = invMenuBase.transform.FindChild( "top_bar/tabs_avatar_part/btn_b_hat" ).gameObject;
		avatarFilters[2] = invMenuBase.transform.FindChild( "top_bar/tabs_avatar_part/btn_c_shirt" ).gameObject;
		avatarFilters[3] = invMenuBase.transform.FindChild( "top_bar/tabs_avatar_part/btn_d_pants" ).gameObject;
		avatarFilters[4] = invMenuBase.transform.FindChild( "top_bar/tabs_avatar_part/btn_e_shoes" ).gameObject;
		avatarFilters[5] = invMenuBase.transform.FindChild( "top_bar/tabs_avatar_part/btn_f_accessories" ).gameObject;
		avatarFilters[6] = invMenuBase.transform.FindChild( "top_bar/tabs_avatar_part/btn_g_set" ).gameObject;
		boostFilters[0] = invMenuBase.transform.FindChild( "top_bar/tabs_boost/btn_a_all" ).gameObject;
		boostFilters[1] = invMenuBase.transform.FindChild( "top_bar/tabs_boost/btn_b_jmp" ).gameObject;
		boostFilters[2] = invMenuBase.transform.FindChild( "top_bar/tabs_boost/btn_c_end" ).gameObject;
		boostFilters[3] = invMenuBase.transform.FindChild( "top_bar/tabs_boost/btn_d_str" ).gameObject;
		boostFilters[4] = invMenuBase.transform.FindChild( "top_bar/tabs_boost/btn_e_dex" ).gameObject;
		boostFilters[5] = invMenuBase.transform.FindChild( "top_bar/tabs_boost/btn_f_spd" ).gameObject;
		customizeFilters[0] = invMenuBase.transform.FindChild( "top_bar/tabs_customize/btn_a_hair" ).gameObject;
		customizeFilters[1] = invMenuBase.transform.FindChild( "top_bar/tabs_customize/btn_b_skin" ).gameObject;
		customizeFilters[2] = invMenuBase.transform.FindChild( "top_bar/tabs_customize/btn_c_face" ).gameObject;
		customizeFilters[3] = invMenuBase.transform.FindChild( "top_bar/tabs_customize/btn_d_gender" ).gameObject;
		
		// The bound of 3 must equal the length of both circle arrays. Children are named
		// btn_boost_0 to btn_boost_2, so the loop index doubles as the name suffix.
		for ( int i = 0; i < 3; i++ ) {
			chooseBoostCircles[i] = invMenuLeftBox.transform.FindChild( "left_box/boost_circle_slots/btn_boost_" + i ).gameObject;
			chooseBoostCircleSprites[i] = chooseBoostCircles[i].transform.FindChild( "spr_circle" ).GetComponent<UISprite>();
		}
		
		bigButton = invMenuLeftBox.transform.FindChild( "left_box/btn_red_big" ).gameObject;
		bigButtonLblTop = bigButton.transform.FindChild( "lbl_top" ).GetComponent<UILabel>();
		bigButtonLblMid = bigButton.transform.FindChild( "lbl_mid" ).GetComponent<UILabel>();
		bigButtonLblBottom = bigButton.transform.FindChild( "lbl_bottom" ).GetComponent<UILabel>();
		
		smallButtonW = invMenuLeftBox.transform.FindChild( "left_box/btn_white_small" ).gameObject;
		// GetComponentInChildren returns the first UILabel found, checking the button itself and
		// then its children. A second label added under this button could be picked instead.
		smallButtonWLabel = smallButtonW.GetComponentInChildren<UILabel>();
		
		smallButtonL = invMenuLeftBox.transform.FindChild( "left_box/btn_red_small_left" ).gameObject;
		smallButtonLLabel = smallButtonL.GetComponentInChildren<UILabel>();
		
		smallButtonR = invMenuLeftBox.transform.FindChild( "left_box/btn_red_small_right" ).gameObject;
		smallButtonRLabel = smallButtonR.GetComponentInChildren<UILabel>();
		
		buttonBackground = invMenuLeftBox.transform.FindChild( "left_box/button_background" ).gameObject;
		
		avatarBackdrop = invMenuLeftBox.transform.FindChild( "left_box/avatar_window" ).gameObject;
		// These two corners set the area the mirror camera covers. They are fetched before being
		// passed to the avatar stage below.
		topLeftBackdrop = invMenuLeftBox.transform.FindChild( "left_box/avatar_window/topLeft"  );
		bottomRightBackdrop = invMenuLeftBox.transform.FindChild( "left_box/avatar_window/bottomRight" );
		// These are static fields, so each new SharedInventoryUI overwrites them. Whichever menu
		// was constructed last owns the avatar preview.
		AvatarStageController.tlMirrorPos = topLeftBackdrop;
		AvatarStageController.brOppMirrorPos = bottomRightBackdrop;
		// AvatarStageController.mirrorCam must already exist and MainMenu.uiCamera should already
		// be set. Otherwise this throws or binds a null source camera, because the value is copied
		// only once here.
		AvatarStageController.mirrorCam.sourceCamera = MainMenu.uiCamera;
		
		evolveItemBox = invMenuLeftBox.transform.FindChild( "left_box/NW_UI_ITEM_BOX" ).GetComponent<ItemMenuBox>();
		evolveArrow = invMenuLeftBox.transform.FindChild( "left_box/spr_img_arrow" ).gameObject;
		enhanceXPBar = invMenuLeftBox.transform.FindChild( "left_box/bar_exp" ).gameObject;
		// The current and difference bars are two filled sprites in the same "bar" parent. The
		// difference bar shows the XP that enhancing would add on top of the current amount.
		currentXPBar = enhanceXPBar.transform.FindChild( "bar/spr_bar_inside_current" ).GetComponent<UIFilledSprite>();
		updatedXPBar = enhanceXPBar.transform.FindChild( "bar/spr_bar_inside_difference" ).GetComponent<UIFilledSprite>();
		gainedXPLabel = enhanceXPBar.transform.FindChild( "lbl_accumulative_numb" ).GetComponent<UILabel>();
		evolveTimer = invMenuLeftBox.transform.FindChild( "left_box/evolve_time" ).gameObject;
		evolveTimerLbl = evolveTimer.transform.FindChild( "lbl_time_required" ).GetComponent<UILabel>();

		ninjaPointParent = invMenuBase.transform.FindChild( "top_bar/header/ninja_pts" ).gameObject;
		winNinjaPointLabel = ninjaPointParent.transform.FindChild( "lbl_np_win_num" ).GetComponent<UILabel>();
		loseNinjaPointLabel = ninjaPointParent.transform.FindChild( "lbl_np_lose_num" ).GetComponent<UILabel>();
		
		stageInfoParent = invMenuBase.transform.FindChild( "top_bar/header/level_header" ).gameObject;
		levelSelectedLabel = stageInfoParent.transform.FindChild( "lbl_stage_name" ).GetComponent<UILabel>();
		themeSelectedSprite = stageInfoParent.transform.FindChild( "spr_stage_icon" ).GetComponent<UISprite>();
	
		loadingIcon = invMenuLeftBox.transform.FindChild( "left_box/NW_UI_LOADING_ICON" ).gameObject;
		// The cycler hangs off the menu base rather than the left box, unlike the item box and
		// buttons.
		menuCycler = invMenuBase.transform.FindChild( "parent_Cycler" ).GetComponent<ItemMenuCycler>();
		
	}
}
