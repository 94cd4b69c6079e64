/*
 * A stage button on the map that shows the stage number, a lock state and the stars earned.
 * InitializeNode stores the theme and level indices, then draws the label and stars from them.
 * Star counts come from LeaderboardManager, using the level ID found in the current theme refs at
 * those indices.
 */
using UnityEngine;

public class MapNode : EventButton
{  
	public UISprite unlockedRedSprite;
	public UISprite lockIconSprite;
	public UILabel stageNumLabel;
	public UISprite[] stars = new UISprite[3];
	
	public int themeSelected;
	public int levelSelected;

	
	public MapNode()
	{

	}//end Cons

	
	public void InitializeNode(int theme, int level)
	{
		themeSelected = theme;
		levelSelected = level;
		
		SetButtonHeader();
		DrawStageStars();
	}//end Initialize
	
	
	public void LockStage(bool lockStage)
	{
		stageNumLabel.enabled = !lockStage;
		lockIconSprite.enabled = lockStage;
		unlockedRedSprite.enabled = !lockStage;
		
		// The collider is switched off while the stage is locked, so the node cannot be clicked; a
		// node without a collider only changes its sprites.
		if(gameObject.collider != null)
        {
			gameObject.collider.enabled = !lockStage;
		}
	}//end LockStage
	
	
	private void SetButtonHeader()
	{
		// Levels are zero-based, so level 0 is labelled "1".
		stageNumLabel.text = (levelSelected + 1).ToString();
	}//end SetButtonHeader
	
	
	/// <summary>
	/// Enables the first starsToShow sprites and disables the rest. With 2 stars, stars[0] and
	/// stars[1] show and stars[2] hides.
	/// </summary>
	protected virtual void DrawStageStars()
	{
		int starsToShow = LeaderboardManager.Leaderboard.GetLevelStars(Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[themeSelected].levels[levelSelected].levelID, themeSelected);

		for(int i = 0; i< starsToShow; i++)
        {
			stars[i].enabled = true;
		}
		
		for(int i = starsToShow; i< stars.Length; i++)
        {
			stars[i].enabled = false;
		}
	}//end DrawStageStars
	
	public int GetStageStars()
    {
		return LeaderboardManager.Leaderboard.GetLevelStars(Ixnonex.NinjaWarrior.Globals.GetCurrentThemeRefs()[themeSelected].levels[levelSelected].levelID, themeSelected);
	}
	
	
	public Pair<int,int> GetThemeAndLevel()
    {
		return new Pair<int,int>(themeSelected,levelSelected);
	}//end GetThemeAndLevel
	
	
	private void DisplayTopFriend()
    {
	}//end DisplayTopFriend

	
	private void SetTopFriendPicture()
    {
	}//end SetTopFriendPicture
	
	
}//end MapNode
