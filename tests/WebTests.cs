/*
 * Saves a one-fuselage plane in the build scene, then checks the upload's url, message and copied
 * link, and that the main menu lists and previews that saved plane.
 */
using System;
using UnityEngine;
using Xunit;

public class WebTests
{
	/// <summary>
	/// Opens the editor, adds a fuselage and saves the design through the file menu.
	/// </summary>
	public static PlaneController SaveNewDesign(out UISaveMenu saveMenu)
	{
		TestGame.Start("Build");
		Scenes.Frames(1);
		BuildController.Instance.AddComponent(Scenes.fuselagePrefab);
		saveMenu = (UISaveMenu)UnityEngine.Object.FindObjectOfType(typeof(UISaveMenu));
		BuildController.Instance.fileMenu.OnSaveClicked();
		// Three frames let the save finish before config.url and the response label are read.
		Scenes.Frames(3);
		return BuildController.Instance.planeController;
	}

	[Fact]
	public void SaveUploadsTheDesignAndShowsItsLink()
	{
		UISaveMenu saveMenu;
		PlaneController plane = SaveNewDesign(out saveMenu);

		// Saved urls are expected to be exactly five characters long.
		Assert.Equal(5, plane.config.url.Length);
		Assert.StartsWith("Save successful.", saveMenu.responseLabel.text);
		Assert.Equal("http://www.planes.example/lift/" + plane.config.url, GUIUtility.systemCopyBuffer);
		Assert.True(saveMenu.doneButton.activeSelf);
	}

	[Fact]
	public void MenuListsSavedPlanesAndBuildsThePreviewFromTheFetchedConfig()
	{
		UISaveMenu saveMenu;
		string url = SaveNewDesign(out saveMenu).config.url;
		TestGame.Start("Menu");
		Scenes.Frames(6);

		MainMenuController menu = (MainMenuController)UnityEngine.Object.FindObjectOfType(typeof(MainMenuController));
		// Entries read "New Plane (url)", so -1 here means the saved design was not listed.
		int index = Array.IndexOf(menu.planeList.texts, string.Format("New Plane ({0})", url));
		Assert.True(index >= 0);
		menu.planeList.selectedIndex = index;
		Scenes.Frames(6);

		PlaneController preview = AirTrafficController.Instance.currentController;
		Assert.Equal(url, preview.config.url);
		// Exactly one component, the fuselage added by SaveNewDesign, must be rebuilt in the
		// preview.
		Assert.IsType<Fuselage>(Assert.Single(preview.components));
		Assert.True(menu.editButton.activeSelf);
		Assert.False(menu.cloneButton.activeSelf);
	}
}
