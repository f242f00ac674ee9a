using UnityEngine;

public class UIFileMenu : UIBuildMenu 
{	
	public GameObject		publishButton;
	public GameObject		saveButton;
	
	public UIPublishMenu	publishMenu;
	public UISaveMenu		saveMenu;

	//------------------------------------------
	//	Update
	//------------------------------------------
	
	private void Update()
	{	
		// hide publish and save buttons if the plane has already been publish
		PlaneController plane = BuildController.Instance.planeController;
		
		// Once the plane is published, the publish and save buttons are hidden. The activeSelf
		// check makes this happen only once, and nothing here shows them again.
		if (plane != null && plane.config.isPublished)
		{
			if (publishButton.activeSelf)
			{
				publishButton.SetActive(false);
				saveButton.SetActive(false);
			}
		}
	}
	
	//------------------------------------------
	//	OnSaveClicked
	//------------------------------------------

	public void OnSaveClicked()
	{
		saveMenu.Show();
	}
	
	//------------------------------------------
	//	OnSaveNewClicked
	//------------------------------------------

	public void OnSaveNewClicked()
	{
		PlaneController plane = BuildController.Instance.planeController;
		// Clearing the url makes this save go out without the current link. The url from the save
		// response then replaces it.
		plane.config.url = string.Empty;
		
		OnSaveClicked();
	}
	
	//------------------------------------------
	//	OnTestClicked
	//------------------------------------------

	public void OnTestClicked()
	{
		BuildController.Instance.Test();
	}

	//------------------------------------------
	//	OnPublishClicked
	//------------------------------------------
	
	public void OnPublishClicked()
	{
		publishMenu.Show();
	}
	
	//------------------------------------------
	//	OnQuitClicked
	//------------------------------------------
	
	public void OnQuitClicked()
	{
		BuildController.Instance.Quit();
	}
}
