/*
 * Profile panel for picking the user level. Opening it preselects the stored level. Next, or any
 * change while auto-confirming, closes the panel and saves the controller's selected level to
 * settings.
 */
using UnityEngine;

public class SelectUserLevelProfilePanelBehaviour : PanelBase
{
	public SelectUserLevelControllerBehaviour SelectLevelController;

	public bool isAutoConfirming;

	public override void OnOpened()
	{
		base.OnOpened();
		SelectLevelController.SelectLevel(BasicObjects.Instance.SettingsManager.GetUserLevelId());
	}

	public void OnUselLevelChanged(int userLevelId)
	{
		if (isAutoConfirming)
		{
			OnNextClicked();
		}
	}

	public void OnNextClicked()
	{
		BasicObjects.Instance.ScreenManager.ClosePanel(this);
		BasicObjects.Instance.SettingsManager.SetUserLevel(SelectLevelController.SelectedUserLevelId);
	}

	public void OnCloseClickedHandler()
	{
		BasicObjects.Instance.ScreenManager.ClosePanel(this);
	}
}
