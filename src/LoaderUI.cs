/*
 * Singleton that only holds inspector references and state fields for a UI panel; it has no
 * methods.
 */
using UnityEngine;

public class LoaderUI : Singleton<LoaderUI>
{
	public UIPanel rootPanel;
	public ScrollList list;
	public UISlider windSlider;
	public UILabel windLabel;
	private bool isVisible;
	public UIPopupList spawnpointList;
	public string selectedSpawnPoint;
	private WWW logWWW;
}
