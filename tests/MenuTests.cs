/*
 * Covers the main menu and the editor paths that feed it. Upload builds a one-fuselage plane in
 * the Build scene, saves or publishes it, and returns its url. OpenMenu then starts the Menu scene
 * and waits before Select picks the list entry whose text ends in "(url)". Console swaps standard
 * output for a StringWriter so that logged plays can be searched. Upload must come before
 * OpenMenu, because the menu reads the plane list when its scene opens.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Builds a one-fuselage plane in the editor and saves or publishes it; gives its url.
	/// </summary>
	public static string Upload(string name, bool publish)
	{
		TestGame.Start("Build");
		Scenes.Frames(1);
		// The fuselage becomes the plane's only part, which CreateEditAndCloneOpenTheEditor relies
		// on when it checks for a single component.
		BuildController.Instance.AddComponent(Scenes.fuselagePrefab);
		TestGame.Find<UIEditMenu>().planeNameInput.value = name;
		// A frame passes so the name typed into the edit menu is in place before saving or
		// publishing.
		Scenes.Frames(1);
		UIPublishMenu publishMenu = TestGame.Find<UIPublishMenu>();
		publishMenu.authorInput.value = "Ann";
		publishMenu.commentInput.value = "notes of " + name;
		if (publish)
			publishMenu.OnPublishClicked();
		else
			BuildController.Instance.fileMenu.OnSaveClicked();
		// Three frames let the save or publish finish before the url is read back.
		Scenes.Frames(3);
		return BuildController.Instance.planeController.config.url;
	}

	/// <summary>
	/// Opens the menu and waits for the first preview before selecting the plane.
	/// </summary>
	static MainMenuController OpenMenu(string url)
	{
		TestGame.Start("Menu");
		// Six frames give the list and its first preview time to load before anything is selected.
		Scenes.Frames(6);
		MainMenuController menu = TestGame.Find<MainMenuController>();
		Select(menu, url);
		return menu;
	}

	static void Select(MainMenuController menu, string url)
	{
		// List entries read "name (url)", so a name that contains parentheses, like "Jet (mk2)",
		// still matches on its url. If nothing matches, FindIndex gives -1.
		menu.planeList.selectedIndex = Array.FindIndex(menu.planeList.texts, t => t.EndsWith("(" + url + ")"));
		Scenes.Frames(6);
	}

	static string Console(Action action)
	{
		TextWriter output = System.Console.Out;
		StringWriter captured = new StringWriter();
		// Output is put back in finally, so a failing action cannot leave later tests writing into
		// this buffer.
		System.Console.SetOut(captured);
		try
		{
			action();
		}
		finally
		{
			System.Console.SetOut(output);
		}
		return captured.ToString();
	}

	[Fact]
	public void PublishedToggleClearsThenListsOnlyPublishedPlanes()
	{
		string saved = Upload("Plain", false);
		string published = Upload("Jet (mk2)", true);
		MainMenuController menu = OpenMenu(saved);
		Assert.Equal(saved, AirTrafficController.Instance.currentController.config.url);

		menu.publishedToggle.value = true;
		// Turning the toggle on clears the list, the preview and the author at once, before the
		// published list arrives.
		menu.OnPublishedToggleChanged();
		Assert.Empty(menu.planeList.texts);
		Assert.Null(AirTrafficController.Instance.currentController);
		Assert.Equal(string.Empty, menu.authorLabel.text);

		Scenes.Frames(6);
		Select(menu, published);
		Assert.Contains(string.Format("Jet (mk2) ({0})", published), menu.planeList.texts);
		Assert.DoesNotContain(string.Format("Plain ({0})", saved), menu.planeList.texts);
		Assert.Equal(published, AirTrafficController.Instance.currentController.config.url);
		// A published plane can be cloned but not edited.
		Assert.True(menu.cloneButton.activeSelf);
		Assert.False(menu.editButton.activeSelf);
		Assert.Equal("Ann", menu.authorLabel.text);
		Assert.Equal("notes of Jet (mk2)", menu.notesLabel.text);
	}

	[Fact]
	public void StartSavesThePlaneAndPassageLogsThePlayAndLoadsTheLevel()
	{
		string url = Upload("Flyer", false);
		MainMenuController menu = OpenMenu(url);
		string output = Console(() =>
		{
			menu.OnStart2Clicked();
			Scenes.Frames(4);
		});

		Assert.Equal("Lift 2", Application.loadedLevelName);
		Assert.Equal(url, PlayerPrefs.GetString("lastConfig.url"));
		// Starting from the menu records the passage spawn point as the last pose.
		Assert.Equal("0,120,-400", PlayerPrefs.GetString("lastConfig.position"));
		Assert.Contains("play: " + url, output);
		PlaneController plane = AirTrafficController.Instance.currentController;
		Assert.Equal(url, plane.config.url);
		Assert.True(Vector3.Distance(new Vector3(0, 120, -400), plane.transform.position) < 5f);
	}

	[Fact]
	public void CreateEditAndCloneOpenTheEditor()
	{
		string url = Upload("Original", false);
		OpenMenu(url).OnEditClicked();
		Scenes.Frames(2);
		Assert.Equal("Build", Application.loadedLevelName);
		Assert.Equal(url, BuildController.Instance.planeController.config.url);
		Assert.Single(BuildController.Instance.planeController.components);

		OpenMenu(url).OnCloneClicked();
		Scenes.Frames(2);
		PlaneController clone = BuildController.Instance.planeController;
		// The clone gets a new url and keeps the original's name and part.
		Assert.Equal("12345", clone.config.url);
		Assert.Equal("Original", clone.name);
		Assert.Single(clone.components);

		OpenMenu(url).OnCreateClicked();
		Scenes.Frames(2);
		Assert.Equal("New Plane", BuildController.Instance.planeController.name);
		Assert.Empty(BuildController.Instance.planeController.components);
	}

	[Fact]
	public void ClickOnThePreviewBreaksThePartOff()
	{
		OpenMenu(Upload("Fragile", false));
		PlaneController preview = AirTrafficController.Instance.currentController;
		PlaneComponent fuselage = preview.components[0];
		// The ray from the screen centre hits the preview's single fuselage.
		Engine.SetMouse(new Vector3(Screen.width / 2, Screen.height / 2, 0));
		TestGame.Tap(KeyCode.Mouse0);
		Scenes.Frames(1);

		Assert.Empty(preview.components);
		// Breaking off the only part leaves the preview empty, and the part flies on as its own
		// wreck.
		PlaneController wreck = Assert.Single(AirTrafficController.Instance.dumbControllers);
		Assert.Same(fuselage, Assert.Single(wreck.components));
	}

	[Fact]
	public void PlaysAreLoggedWithTheService()
	{
		TestGame.Start("Menu");
		string output = Console(() =>
		{
			Logger.LogPlay("___TEST___");
			Scenes.Frames(1);
		});
		Assert.Contains("play: ___TEST___", output);
	}

	[Fact]
	public void NamedConfigsAreKeptUnlessOverwriteIsOff()
	{
		TestGame.Start("Menu");
		PlaneConfigController configs = new GameObject("configs").AddComponent<PlaneConfigController>();
		Assert.True(configs.AddConfig("a", "first"));
		// With overwrite off, an existing name is kept and the call returns false. The default
		// overwrites.
		Assert.False(configs.AddConfig("a", "second", false));
		Assert.Equal("first", configs.GetConfig("a"));
		Assert.True(configs.AddConfig("a", "third"));
		Assert.Equal("third", configs.GetConfig("a"));
		// An unknown name gives an empty string, not null.
		Assert.Equal(string.Empty, configs.GetConfig("b"));
	}
}
