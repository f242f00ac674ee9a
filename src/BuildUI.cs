/*
 * Sets the build screen's starting layout: the hierarchy and file menus are shown and the rest
 * hidden, with the parts menu optional.
 */
using UnityEngine;

public class BuildUI: MonoBehaviour
{
	public UIHierarchyMenu hierarchyMenu;
	public UIPartsMenu partsMenu;
	public UIEditMenu editMenu;
	public UISimulationMenu simMenu;
	public UIPublishMenu publishMenu;
	public UISaveMenu saveMenu;
	public UIFileMenu fileMenu;

	// Use this for initialization
	private void Start ()
	{
		hierarchyMenu.Show();
		simMenu.Hide();
		if(partsMenu != null) {
			partsMenu.Hide();
		}
		editMenu.Hide();
		publishMenu.Hide();
		saveMenu.Hide();
		fileMenu.Show();
	}
}
