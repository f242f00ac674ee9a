using UnityEngine;

/// <summary>
/// UI label for a plane in the plane label list.
/// </summary>
public class UIPlaneLabel : MonoBehaviour
{
    public UILabel label;

    /// <summary>
    /// Clicking the plane's own label selects the whole plane instead of one part.
    /// </summary>
    void OnClick()
    {
        BuildController.Instance.SelectPlane();
    }
}
