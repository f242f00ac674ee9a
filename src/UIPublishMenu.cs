/*
 * Publish dialog: the form collects author and notes, and OnPublishClicked writes them onto the
 * plane's config with the freshly built config string before starting an upload. Update then polls
 * the uploader until it finishes. On success the returned url and the published flag go onto the
 * config, the config is registered in PlaneLoader under that url, and the link is copied to the
 * clipboard.
 */
using UnityEngine;

public class UIPublishMenu : UIBuildMenu 
{
	public GameObject	publishRoot;
	public GameObject	responseRoot;
	
	public UIInput		authorInput;
	public UIInput		commentInput;
	public UILabel		responseLabel;
	
	private bool		isUploading;
	
	//------------------------------------------
	//	Show
	//------------------------------------------
	
	public override void Show ()
	{
		// Every opening starts on the form, with the result view from any earlier attempt hidden.
		base.Show ();
		
		responseRoot.SetActive(false);
		publishRoot.SetActive(true);
	}

	//------------------------------------------
	//	OnCancelClicked
	//------------------------------------------
	
	public void OnCancelClicked()
	{
		Hide();
	}
	
	//------------------------------------------
	//	OnPublishClicked
	//------------------------------------------
	
	public void OnPublishClicked()
	{
		PlaneController controller = BuildController.Instance.planeController;
		
		// The config string and name are refreshed just before the upload, so it carries the
		// current build and plane name.
		string config = BuildController.Instance.BuildConfig();
		controller.config.config = config;
		controller.config.name = controller.name;
		controller.config.author = authorInput.value;
		controller.config.notes = commentInput.value;
		
		// upload the plane
		PlaneUploader.Instance.Upload(controller, true);

		publishRoot.SetActive(false);
		responseRoot.SetActive(true);
		responseLabel.text = "Uploading...";
		// Lets Update start polling. The flag drops as soon as isDone is seen, so each upload's
		// result is handled once.
		isUploading = true;
	}

	//------------------------------------------
	//	OnDoneClicked
	//------------------------------------------

	public void OnDoneClicked()
	{
		// Finishing goes through BuildController rather than Hide.
		BuildController.Instance.PublishComplete();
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
					responseLabel.text = "Publishing failed. " + PlaneUploader.Instance.error;
				}
				else
				{
					// parse contents and get the newly assigned url
					SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse(PlaneUploader.Instance.response);
					Debug.Log("UIPublishMenu PlaneUploader response: " + json.ToString());
					// A request can complete without a transport error and still carry "response":
					// "FAIL" in its body; the plane then stays as it was.
					if (json["response"] == "FAIL")
					{
						responseLabel.text = "Publishing failed.";
						return;
					}
					
					PlaneController controller = BuildController.Instance.planeController;
					// PlaneLoader keys configs by url, so SetConfig runs only after the new url is
					// stored.
					controller.config.url = json["url"];
					controller.config.isPublished = true;
					
					// update the planeloader dictionary
					PlaneLoader.Instance.SetConfig(controller.config.url, controller.config);
					
					// copy the url to the clipboard
					TextEditor te = new TextEditor();
					te.content = new GUIContent("http://www.planes.example/lift/"+controller.config.url);
					te.SelectAll();
					te.Copy();
					
					responseLabel.text = "Publishing successful. Link copied to clipboard:\n\n" + te.content.text;
				}
			}
		}	
	}
}
