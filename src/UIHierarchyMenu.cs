/*
 * Shows the selected plane's structure in the build menu as a list: the plane's name on a root
 * label, up to ten attachment labels, then up to twenty component labels filled from a depth-first
 * walk of the plane's transform tree. Labels are created once in Start. On every visible frame
 * they are hidden, refilled and re-shown, with the selected item colored green. Clicking a
 * component label selects it through BuildController. Scrolling on a label is passed to the menu,
 * which moves an offset into the flattened component list so later components can be shown.
 */
using UnityEngine;

/// <summary>
/// UI label for a plane component in the hierarchy label list.
/// </summary>
public class UIHierarchyLabel : MonoBehaviour
{
    public UIHierarchyMenu menu;
    public UILabel label;
    public PlaneComponent component;

    /// <summary>
    /// Label was clicked; select component with build input.
    /// </summary>
    void OnClick()
    {
        if (component != null)
        {
            BuildController.Instance.Select(component);
        }
        else
        {
            // A label with no component clears the selection instead of selecting.
            BuildController.Instance.Unselect(null);
        }
    }

    void OnScroll(float delta)
    {
        // trigger scroll in parent
        menu.OnScroll(delta);
    }
}

/// <summary>
/// UI build menu that shows part hierarchy for selected plane.
/// </summary>
public class UIHierarchyMenu : UIBuildMenu
{
    public GameObject hierarchyLabelRoot;
    public GameObject hierarchyLabelPrefab;
    public GameObject attachmentLabelRoot;
    public GameObject attachmentLabelPrefab;
    public UIHierarchyLabel[] hierarchyLabels;
    /// <summary>
    /// Counts every component found in the last walk, shown or not, so OnScroll can bound the
    /// offset.
    /// </summary>
    int currentLabelCount = 0;
    public UIAttachmentLabel[] attachmentLabels;
    int currentAttachmentCount = 0;
    public UIPlaneLabel planeLabel;
    /// <summary>
    /// Index in the flattened component list of the component shown in hierarchyLabels[0].
    /// </summary>
    int offset = 0;

    void Start()
    {
        // setup hierarchy labels
        hierarchyLabels = new UIHierarchyLabel[20];
        for (int i = 0; i < 20; i++)
        {
            GameObject labelGo = NGUITools.AddChild(this.hierarchyLabelRoot, this.hierarchyLabelPrefab);
            UIHierarchyLabel label = labelGo.GetComponent<UIHierarchyLabel>();
            this.hierarchyLabels[i] = label;
            // Hierarchy labels need this back reference so their scroll events reach OnScroll.
            label.menu = this;
        }

        // setup attachment labels
        attachmentLabels = new UIAttachmentLabel[10];
        for (int i = 0; i < 10; i++)
        {
            GameObject labelGo = NGUITools.AddChild(this.attachmentLabelRoot, this.attachmentLabelPrefab);
            UIAttachmentLabel label = labelGo.GetComponent<UIAttachmentLabel>();
            this.attachmentLabels[i] = label;
            // Attachment labels are placed once at 20-unit steps, while hierarchy labels are
            // repositioned every frame in BuildHierarchy.
            this.attachmentLabels[i].transform.localPosition = new Vector3(0, -20 * i, 0);
        }
    }

    void Update()
    {
        // only run if visible
        if (!this.isVisible)
        {
            return;
        }

        // hide labels
        for (int i = 0; i < this.hierarchyLabels.Length; i++)
        {
            // Hiding everything first keeps labels from a longer list in an earlier frame from
            // staying visible.
            this.hierarchyLabels[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < this.attachmentLabels.Length; i++)
        {
            this.attachmentLabels[i].gameObject.SetActive(false);
        }

        // change the root label to be the selected arcraft
        PlaneController root = BuildController.Instance.planeController;
        if (root != null)
        {
            this.planeLabel.label.text = root.name;
            if (BuildController.Instance.selectedPlane == root)
            {
                this.planeLabel.label.color = Color.green;
            }
            else
            {
                this.planeLabel.label.color = Color.white;
            }

            // go through parts
            for (int i = 0; i < root.attachments.Count && i < this.attachmentLabels.Length; i++)
            {
                // There are only 10 attachment labels, so attachments past the tenth get no label.
                this.attachmentLabels[i].gameObject.SetActive(true);
                this.attachmentLabels[i].label.text = root.attachments[i].planeConfig + "(Attachment)";
                this.attachmentLabels[i].attachment = root.attachments[i];
                if (BuildController.Instance.selectedAttachment == root.attachments[i])
                {
                    this.attachmentLabels[i].label.color = Color.green;
                }
                else
                {
                    this.attachmentLabels[i].label.color = Color.white;
                }
            }
            // This is the full attachment count, not capped at ten, and BuildHierarchy uses it to
            // start the component rows below that many 20-unit rows.
            this.currentAttachmentCount = root.attachments.Count;
            // Reset before the walk so the count reflects only this frame's tree.
            this.currentLabelCount = 0;
            this.BuildHierarchy(root.transform, 0);
        }

        // refresh the panel so we don't need to compile here
        this.rootPanel.Refresh();
    }

    void BuildHierarchy(Transform parent, int depth)
    {
        // find all components and build hierarchy labels
        int childCount = parent.childCount;
        for (int i = 0; i < childCount; i++)
        {
            GameObject childGo = parent.GetChild(i).gameObject;
            PlaneComponent component = childGo.GetComponent<PlaneComponent>();
            if (component != null)
            {
                // set attributes for label
                if (this.currentLabelCount >= this.offset && (this.currentLabelCount - this.offset) < this.hierarchyLabels.Length)
                {
                    // make the second part label
                    UIHierarchyLabel label = this.hierarchyLabels[this.currentLabelCount - this.offset];
                    label.gameObject.SetActive(true);
                    // Example: with 2 attachments, offset 3 and currentLabelCount 5, the component
                    // goes in slot 2 at y = -2*20 + -2*20 = -80.
                    label.transform.localPosition = new Vector3(0, -this.currentAttachmentCount * 20 + -(this.currentLabelCount - this.offset) * 20, 0);
                    label.component = component;
                    string prefix = string.Empty;
                    // One space of indentation per level of depth.
                    for (int j = 0; j < depth; j++)
                    {
                        prefix += " ";
                    }
                    label.label.text = string.Format("{0} {1} ({2})", prefix, component.name, component.GetType().ToString());

                    // highlight if is selected
                    if (component == BuildController.Instance.selectedComponent)
                    {
                        label.label.color = Color.green;
                    }
                    else
                    {
                        label.label.color = Color.white;
                    }
                }

                // Counted whether or not it got a label, so scrolling sees the whole list length.
                this.currentLabelCount++;

                // Recursion only descends through children that have a PlaneComponent, so
                // components under a child without one are never listed.
                this.BuildHierarchy(component.transform, depth + 1);
            }
        }
    }

    public void OnScroll(float delta)
    {
        // Only the direction of the scroll is used, so each event moves the list by one row.
        int deltaSign = (int)Mathf.Sign(delta);
        // The upper bound is max(20, count) - 20: with 25 components the offset ranges over 0..5,
        // and with 20 or fewer it stays 0.
        this.offset = Mathf.Clamp(this.offset + deltaSign, 0, Mathf.Max(this.hierarchyLabels.Length, this.currentLabelCount) - this.hierarchyLabels.Length);
        Debug.Log(this.offset);
    }
}
