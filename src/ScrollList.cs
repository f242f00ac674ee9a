using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A list of text lines with one selected. A click on a line sets selectedIndex.
/// </summary>
public class ScrollList : MonoBehaviour
{
	public int selectedIndex;
	public string[] texts;

	/// <summary>
	/// Null entries are no lines. The selection keeps its index, clamped to the lines.
	/// </summary>
	public void SetTexts(string[] newTexts)
	{
		List<string> lines = new List<string>();
		foreach (string text in newTexts)
		{
			if (text != null)
				lines.Add(text);
		}
		texts = lines.ToArray();
		selectedIndex = Mathf.Clamp(selectedIndex, 0, Mathf.Max(texts.Length - 1, 0));
	}

	/// <summary>
	/// The selected line, or an empty string when the list has none.
	/// </summary>
	public string GetSelection()
	{
		return texts.Length > 0 ? texts[Mathf.Clamp(selectedIndex, 0, texts.Length - 1)] : string.Empty;
	}

	public void Clear()
	{
		texts = new string[0];
		selectedIndex = 0;
	}
}
