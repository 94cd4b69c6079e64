using UnityEngine;

/// <summary>
/// The first-stage tutorial's (SelectLevelOne) view of the stage select menu on the same object
/// (NW_UI_MAP, Menu_SinglePlayerStageSelect). That menu lists the current theme's stages as slots
/// in a table rather than nodes on a map, and each slot holds under btn_stage the buttons a
/// node's level popup had (btn_leaderboard, btn_friends_dojo_ranking): a slot is both the level
/// node and its popup, showing once the table is laid out.
/// </summary>
public class Menu_Map : MonoBehaviour
{
	Transform levelPopup;

	public bool IsDone()
	{
		return GetComponent<Menu_SinglePlayerStageSelect>().IsDone();
	}

	public void DisableDragging()
	{
		transform.FindChild("tbl_stage_selection/tbl_parent").GetComponent<UIDraggablePanel>().enabled = false;
	}

	// Only the current theme's stages exist, so theme picks nothing.
	public Transform GetLevelNode(int theme, int level)
	{
		levelPopup = transform.FindChild("tbl_stage_selection/tbl_parent/tbl_moveable_table/NW_UI_STAGE_SELECT_STAGE_" + level.ToString("00"));
		return levelPopup;
	}

	public bool IsPopupShowing()
	{
		return levelPopup != null && IsDone();
	}

	public GameObject GetLevelPopup()
	{
		return levelPopup.gameObject;
	}
}
