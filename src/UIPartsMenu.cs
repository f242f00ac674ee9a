using UnityEngine;
using System.IO;

/// <summary>
/// UI label for a part in the parts label list.
/// </summary>
public class UIPartsLabel : MonoBehaviour
{
    public UILabel label;
    public string partName = string.Empty;
}

/// <summary>
/// UI build menu that shows list of parts.
/// </summary>
public class UIPartsMenu : UIBuildMenu
{
    public GameObject partsLabelRoot;
    public GameObject partsLabelPrefab;
    public UIPartsLabel[] partsLabels;
    int currentLabelCount;

    void Start()
    {
        // setup hierarchy labels
        partsLabels = new UIPartsLabel[20];
        for (int i = 0; i < 20; i++)
        {
            GameObject labelGo = NGUITools.AddChild(this.partsLabelRoot, this.partsLabelPrefab);
            UIPartsLabel label = labelGo.GetComponent<UIPartsLabel>();
            this.partsLabels[i] = label;
        }
    }

    void Update()
    {
        // only run if visible
        if (!this.isVisible)
        {
            return;
        }

        // hide all labels
        for (int i = 0; i < this.partsLabels.Length; i++)
        {
            this.partsLabels[i].gameObject.SetActive(false);
        }
        // This is reset before the scan so the counting starts fresh on every frame.
        this.currentLabelCount = 0;

        // build labels for parts
        string[] directories = Directory.GetDirectories(Application.dataPath + "/../data/parts/");
        for (int i = 0; i < directories.Length; i++)
        {
            Debug.Log(directories[i]);
            this.BuildParts(directories[i]);
        }

        // refresh the panel so we don't need to compile here
        this.rootPanel.Refresh();
    }

    void BuildParts(string dir)
    {

    }
}
