using UnityEngine;

/// <summary>
/// Base of the build menus: a root panel that is shown and hidden with the menu.
/// </summary>
public class UIBuildMenu : MonoBehaviour
{
	public UIPanel rootPanel;
	protected bool isVisible;

	public virtual void Show()
	{
		isVisible = true;
		rootPanel.gameObject.SetActive(true);
	}

	public void Hide()
	{
		isVisible = false;
		rootPanel.gameObject.SetActive(false);
	}
}
