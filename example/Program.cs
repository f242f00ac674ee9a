/*
 * Drives the game from standard input. Main starts a scene through Scenes, runs one frame, then
 * passes each trimmed line to Run, which picks a command by its first word. Some commands move the
 * engine on (frames, click, scroll). Others find a GameObject by path through Find, then type into
 * it, send it a message or print it through Type, Send and Show. Show, ShowChildren, Describe and
 * Points share one output form, "path: what it shows". Any exception from a command is printed
 * after "? ", and reading goes on.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Does the engine's part: starts the scene named by the argument ("Menu" by default), runs its first frame, then reads
/// one command a line from standard input and turns it into frames, keys, clicks and UI events.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Scenes.Start(args.Length > 0 ? args[0] : "Menu");
		// The first frame is shown before any input can come.
		Scenes.Frames(1);
		string line;
		// Reading ends when standard input closes, since ReadLine then returns null.
		while ((line = Console.ReadLine()) != null)
		{
			// Each line gets its own try, so a bad number, an unknown key or a missing object
			// costs only that line.
			try
			{
				Run(line.Trim());
			}
			catch (Exception e)
			{
				Console.WriteLine("? " + e.Message);
			}
		}
	}

	static void Run(string line)
	{
		// The line splits into at most three pieces: the command, its first argument and
		// everything after it. So "send Menu/start OnClick Wing" gives send, Menu/start and
		// "OnClick Wing".
		string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
			return;
		// rest keeps the spaces inside an argument, so show can take a path whose names hold
		// spaces.
		string rest = line.Substring(words[0].Length).Trim();
		switch (words[0])
		{
		case "frames":
			Scenes.Frames(words.Length > 1 ? int.Parse(words[1]) : 1);
			break;
		case "press":
			// The key name must match a KeyCode member as spelled, e.g. "Space" or "Mouse0";
			// anything else throws and is printed.
			Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
			break;
		case "release":
			Engine.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
			break;
		case "mouse":
			// words[2] holds everything after X, so only its first word is read as Y; z stays 0.
			Engine.SetMouse(new Vector3(Number(words[1]), Number(words[2].Split(' ')[0]), 0f));
			break;
		case "click":
			// Press and release each get a frame of their own, so scripts see the button down in
			// one frame and up in the next.
			Engine.PressKey(KeyCode.Mouse0);
			Scenes.Frames(1);
			Engine.ReleaseKey(KeyCode.Mouse0);
			Scenes.Frames(1);
			break;
		case "scroll":
			Engine.Scroll(Number(words[1]));
			Scenes.Frames(1);
			break;
		case "type":
			Type(Find(words[1]), words.Length > 2 ? words[2] : string.Empty);
			break;
		case "send":
			Send(Find(words[1]), words[2]);
			break;
		case "show":
			if (words.Length == 1)
				Console.WriteLine("level: " + Application.loadedLevelName);
			else
				Show(Find(rest), rest);
			break;
		default:
			Console.WriteLine("? commands: frames N, press KEY, release KEY, mouse X Y, click, scroll D, type PATH VALUE, send PATH METHOD [ARG], show [PATH]");
			break;
		}
	}

	static float Number(string text)
	{
		// The invariant culture makes "0.5" read as one half whatever the machine's locale.
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	static GameObject Find(string path)
	{
		GameObject go = Engine.Find(path, true);
		// Throwing stops the command, and Main prints "? no object PATH".
		if (go == null)
			throw new ArgumentException("no object " + path);
		return go;
	}

	static void Type(GameObject go, string value)
	{
		// The first of these components that the object has takes the value, so this order decides
		// for an object that carries more than one.
		if (go.GetComponent<UIInput>() != null)
			go.GetComponent<UIInput>().value = value;
		else if (go.GetComponent<UIToggle>() != null)
			go.GetComponent<UIToggle>().value = bool.Parse(value);
		else if (go.GetComponent<UISlider>() != null)
			go.GetComponent<UISlider>().value = Number(value);
		else if (go.GetComponent<ScrollList>() != null)
		{
			ScrollList list = go.GetComponent<ScrollList>();
			int index;
			// A number picks the line by index. Other text is looked up among the lines: "Wing" in
			// {"Fuselage", "Wing"} gives 1, and text that is not found gives -1.
			list.selectedIndex = int.TryParse(value, out index) ? index : Array.IndexOf(list.texts, value);
		}
		else
			Console.WriteLine("? " + go.name + " takes no input");
	}

	/// <summary>
	/// The argument is a number, a prefab's name (the prefab) or text.
	/// </summary>
	static void Send(GameObject go, string methodAndArg)
	{
		string[] parts = methodAndArg.Split(new[] { ' ' }, 2);
		// Without an argument, the message is sent with no parameter.
		if (parts.Length == 1)
		{
			go.SendMessage(parts[0]);
			return;
		}
		float number;
		object arg = parts[1];
		// A number is tried first, then a prefab name. So "3" is sent as 3f, "Wing" as the wing
		// prefab, and anything else as the text itself.
		if (float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			arg = number;
		else if (Scenes.Prefab(parts[1]) != null)
			arg = Scenes.Prefab(parts[1]);
		go.SendMessage(parts[0], arg);
	}

	/// <summary>
	/// Prints what the object shows, then what each active widget below it shows, then the lines
	/// that its scripts draw outside it.
	/// </summary>
	static void Show(GameObject go, string path)
	{
		if (!Describe(go, path))
			Console.WriteLine("{0}: {1} at {2}", path, go.activeInHierarchy ? "active" : "inactive", go.transform.position);
		ShowChildren(go.transform, path);
		// GetComponentsInChildren without its flag returns only active scripts, so lines of
		// inactive objects are not listed.
		foreach (MonoBehaviour script in go.GetComponentsInChildren<MonoBehaviour>())
		{
			// Fields are read one class at a time with DeclaredOnly, so private fields of every
			// class between the script's type and MonoBehaviour are found too.
			for (Type t = script.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					LineRenderer line = f.GetValue(script) as LineRenderer;
					// A line drawn at the scene's root, as the force lines are, is shown under the script's field.
					if (line != null && line.gameObject.activeInHierarchy && line.transform.parent == null)
						Points(script.name + "." + f.Name, line);
				}
			}
		}
	}

	static void Points(string path, LineRenderer line)
	{
		Console.Write("{0}: line", path);
		for (int i = 0; i < line.positionCount; i++)
			Console.Write(" " + line.GetPosition(i));
		Console.WriteLine();
	}

	static void ShowChildren(Transform parent, string path)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			// An inactive child is skipped together with its whole subtree.
			if (!child.gameObject.activeSelf)
				continue;
			// Paths grow depth first, e.g. "UIBuildMenu/rootPanel/label".
			Describe(child.gameObject, path + "/" + child.name);
			ShowChildren(child, path + "/" + child.name);
		}
	}

	static bool Describe(GameObject go, string path)
	{
		UILabel label = go.GetComponent<UILabel>();
		if (label != null)
			Console.WriteLine("{0}: \"{1}\"{2}", path, label.text, label.color == Color.white ? string.Empty : " " + label.color);
		else if (go.GetComponent<UIInput>() != null)
			Console.WriteLine("{0}: \"{1}\"", path, go.GetComponent<UIInput>().value);
		else if (go.GetComponent<UIToggle>() != null)
			Console.WriteLine("{0}: {1}", path, go.GetComponent<UIToggle>().value);
		else if (go.GetComponent<UISlider>() != null)
			Console.WriteLine("{0}: {1}", path, go.GetComponent<UISlider>().value);
		else if (go.GetComponent<ScrollList>() != null)
		{
			ScrollList list = go.GetComponent<ScrollList>();
			Console.WriteLine("{0}: {1} lines", path, list.texts.Length);
			for (int i = 0; i < list.texts.Length; i++)
				Console.WriteLine("{0} {1}", i == list.selectedIndex ? ">" : " ", list.texts[i]);
		}
		else if (go.GetComponent<LineRenderer>() != null)
			Points(path, go.GetComponent<LineRenderer>());
		else
			return false;
		return true;
	}
}
