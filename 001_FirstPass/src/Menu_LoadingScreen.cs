using UnityEngine;

/// <summary>
/// The loading screen (prefab UI/NW_LOADING_UI, registered as MenusToDisplay.LoadScreen). It is
/// shown and hidden directly by the game states rather than through MenuManager, so it takes
/// Instance in Awake and stays across scene loads: a course's loading screen is hidden only once
/// the course scene has loaded. tips holds the localization keys of the tips.
/// </summary>
public class Menu_LoadingScreen : Menu_Base
{
	public static Menu_LoadingScreen Instance;

	public string[] tips;

	UILabel loadingLabel;
	UILabel tipLabel;
	GameObject progressBar;
	UIFilledSprite progressFill;

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);

		loadingLabel = transform.FindChild("lbl_loading").GetComponent<UILabel>();
		tipLabel = transform.FindChild("lbl_tip").GetComponent<UILabel>();
		progressBar = transform.FindChild("progress_bar").gameObject;
		progressFill = transform.FindChild("progress_bar/spr_fill").GetComponent<UIFilledSprite>();
	}

	public void ShowHideLoadingScreen(bool show)
	{
		UIUtils.SetUIWidgetRecursively(gameObject, show);
	}

	public void RandomizeTip()
	{
		tipLabel.text = Localization.instance.Localize(tips[Random.Range(0, tips.Length)]);
	}

	public void SetLoadingLabelText(string text)
	{
		loadingLabel.text = text;
	}

	public void EnableProgressBar(bool enable)
	{
		UIUtils.SetUIWidgetRecursively(progressBar, enable);
	}

	public void FillProgressBar(float amount)
	{
		progressFill.fillAmount = amount;
	}
}
