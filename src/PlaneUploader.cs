/*
 * Sends a plane's config to a web endpoint as a multipart form and tracks the result. Upload
 * builds the request and resets the status fields. Update polls the request each frame, records
 * either the error or the response text, frees the request and sets isDone. Callers start with
 * Upload, wait for isDone, then read error or response. Calling Upload again before completion
 * replaces the pending request.
 */
using UnityEngine;
using System.Text;

public class PlaneUploader : Singleton<PlaneUploader>
{
    private const string UPLOAD = "http://www.planeshare.example/lift/{0}/upload.php";

    private WWW uploadWWW;

	public bool isDone;
	public string error = string.Empty;
	public string response = string.Empty;

	public void Upload(PlaneController c, bool publish = false)
	{
        PlaneConfig config = c.config;

		WWWForm form = new WWWForm();

        form.AddField("action", "upload");
        form.AddField("file", "file");
        form.AddField("version", Constants.version);

        form.AddField("url", config.url);
        form.AddField("publish", publish ? 1 : 0);
        form.AddField("author", config.author);
        form.AddField("comments", config.notes);

        // The file part carries the config JSON as UTF-8, named after the plane's config name.
        form.AddBinaryData("file", Encoding.UTF8.GetBytes(config.config), config.name, "text/plain");

        // The version fills the single placeholder in the endpoint template.
        uploadWWW = new WWW(string.Format(UPLOAD, Constants.version), form);
        Debug.Log(uploadWWW.url);
        isDone = false;
		error = string.Empty;
		response = string.Empty;
	}

	private void Update() {
		if(uploadWWW != null) {
			if(uploadWWW.isDone) {
				if(uploadWWW.error != null) {
          Debug.Log("PlaneUploader error: " + uploadWWW.error);
          error = "error: " + uploadWWW.error;
				}
				else {
           Debug.Log("PlaneUploader win: " + uploadWWW.text);
           response = uploadWWW.text;
				}
        uploadWWW.Dispose();
        uploadWWW = null;
        isDone = true;
			}
		}
	}
}
