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
		// A copy with a cleared url makes this save go out without the current link, and leaves the
		// config registered under that link as it was. The url from the save response then replaces it.
		PlaneConfig c = plane.config;
		plane.config = new PlaneConfig(){dbid = c.dbid, config = c.config, name = c.name, isPublished = c.isPublished, author = c.author, notes = c.notes};
		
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
