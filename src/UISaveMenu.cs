/*
 * Save dialog: showing it immediately builds the config, uploads it as unpublished and hides the
 * done button. Update then polls the uploader and reports the outcome. On success the url from the
 * response replaces the config's url, including the one Save New drops, and the config is
 * registered in PlaneLoader under it.
 */
using UnityEngine;

public class UISaveMenu : UIBuildMenu 
{
	public UILabel		responseLabel;
	public GameObject	doneButton;
	
	private bool		isUploading;
	
	//------------------------------------------
	//	Show
	//------------------------------------------
	
	public override void Show ()
	{
		// Every Show starts a new upload, so opening this menu is itself the save action.
		base.Show ();
		
		// save the plane
		PlaneController controller = BuildController.Instance.planeController;
		
		string config = BuildController.Instance.BuildConfig();
		controller.config.config = config;
		controller.config.name = controller.name;
		
		// upload the plane
		PlaneUploader.Instance.Upload(controller, false);

		responseLabel.text = "Saving...";
		isUploading = true;
		doneButton.SetActive(false);
	}

	//------------------------------------------
	//	OnDoneClicked
	//------------------------------------------
	
	public void OnDoneClicked()
	{
		Hide();
	}
	
	//------------------------------------------
	//	Update
	//------------------------------------------

	private void Update()
	{
		if (isUploading)
		{
			bool isDone = PlaneUploader.Instance.isDone;
			
			if (isDone)
			{
				isUploading = false;
				
				// upload done
				if (PlaneUploader.Instance.error != string.Empty)
				{
					responseLabel.text = "Saving failed. " + PlaneUploader.Instance.error;
				}
				else
				{
					// parse contents and get the newly assigned url
					SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(PlaneUploader.Instance.response);
					
					if (json["response"] != "FAIL")
					{
						Debug.Log("UISaveMenu PlaneUploader response: " + json.ToString());
						
						PlaneController controller = BuildController.Instance.planeController;
						// Unlike publishing, isPublished is left unchanged here.
						controller.config.url = json["url"];
						
						// update the planeloader dictionary
						PlaneLoader.Instance.SetConfig(controller.config.url, controller.config);
						
						// copy the url to the clipboard
						TextEditor te = new TextEditor();
						te.content = new GUIContent("http://www.planes.example/lift/"+controller.config.url);
						te.SelectAll();
						te.Copy();
						
						responseLabel.text = "Save successful. Link copied to clipboard:\n\n" + te.content.text;
					}
					else
					{
						responseLabel.text = "Saving failed.";						
					}
				}

				// Shown after any outcome, success or failure, so the dialog can always be closed
				// once the upload ends.
				doneButton.SetActive(true);
			}
		}	
	}
}
