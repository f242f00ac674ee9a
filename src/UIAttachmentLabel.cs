using UnityEngine;

/// <summary>
/// UI label for an attachment in the hierarchy label list.
/// </summary>
public class UIAttachmentLabel : MonoBehaviour
{
	public UILabel label;
	public Attachment attachment;

	/// <summary>
	/// Clicking the label selects its attachment.
	/// </summary>
	void OnClick()
	{
		BuildController.Instance.SelectAttachment(attachment);
	}
}
