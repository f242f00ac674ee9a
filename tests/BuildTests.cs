using System.Linq;
using UnityEngine;
using Xunit;

public class BuildTests
{
	static UIHierarchyMenu OpenEditor()
	{
		Scenes.Start("Build");
		Scenes.Frames(1);
		return (UIHierarchyMenu)Object.FindObjectOfType(typeof(UIHierarchyMenu));
	}

	[Fact]
	public void AddedPartIsListedInHierarchy()
	{
		UIHierarchyMenu menu = OpenEditor();
		BuildController.Instance.AddComponent(Scenes.wingPrefab);
		Scenes.Frames(2);

		string[] labels = menu.hierarchyLabels.Where(l => l.gameObject.activeSelf).Select(l => l.label.text).ToArray();
		Wing wing = BuildController.Instance.planeController.GetComponentsInChildren<Wing>().Single();
		Assert.Equal(new[] { string.Format(" {0} (Wing)", wing.name) }, labels);
		Assert.Equal("New Plane", menu.planeLabel.label.text);
	}
}
