/*
 * Holds the map nodes for one theme and sets their header, initialization and lock state by index.
 * InitializeStage indexes mapNodes by level, so position i in the list is level i.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapThemeManager : MonoBehaviour
{
	public List<MapNode> mapNodes = new List<MapNode>();
	
	private UILabel themeHeader;
	
	public MapThemeManager ()
	{
	}
	
	
	public void Awake()
    {
		// The header label must be a child named "theme_name"; SetHeader uses it, so it works only
		// after Awake.
		themeHeader = transform.FindChild("theme_name").GetComponent<UILabel>();
	}
	
	public void SetHeader(int theme)
    {
		themeHeader.text = Localization.instance.Localize(Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[theme].name);
		// Appends earned and total stars, giving a header such as "name : 12/30".
		themeHeader.text += " : " + LeaderboardManager.Leaderboard.GetThemeStars(theme).ToString() + "/" + LeaderboardManager.Leaderboard.GetThemeStarsTotal(theme).ToString();
	}
	
	
	public void InitializeStage(int theme, int level)
	{
		mapNodes[level].InitializeNode(theme, level);
		mapNodes[level].InitializeNode(theme, level);
		
	}//end InitializeStages
	
	
	public void LockStage(int stageIndex, bool lockStage)
	{
		if(stageIndex < mapNodes.Count)
        {
			mapNodes[stageIndex].LockStage(lockStage);
		}
	}//end LockStage
	
	
	public void LockAllStages(bool lockStages)
	{
		for(int i = 0; i < mapNodes.Count; i ++)
		{
			mapNodes[i].LockStage(lockStages);
		}
	}//end LockStage
	
	
	public void LockStages(int lockPastIndex)
	{
		// This loop stops at mapNodes.Count, so a larger lockPastIndex unlocks every node.
		for(int i = 0; i < lockPastIndex && i < mapNodes.Count; i++)
        {
			mapNodes[i].LockStage(false);
		}
		
		// Nodes from lockPastIndex onward are locked. With 5 nodes and lockPastIndex 3, nodes 0–2
		// unlock and nodes 3–4 lock.
		for(int i = lockPastIndex; i < mapNodes.Count; i++)
        {
			mapNodes[i].LockStage(true);
		}
	}//end LockStages
	
	
	public void ShowTheme(bool showTheme)
	{
		this.gameObject.SetActive(showTheme);
	}//end ShowTheme

	public MapNode GetLevelNode(int level)
    {
		// An out-of-range level clamps to the nearest node: level 7 with 5 nodes returns node 4,
		// and -1 returns node 0.
		return mapNodes[Mathf.Clamp(level, 0, mapNodes.Count - 1)];
	}

}//end MapThemeManager
