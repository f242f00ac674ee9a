/*
 * While the menu is visible, each frame gives every component of the current plane a forward
 * velocity taken from the input field and shows the magnitudes of the plane's total lift, drag,
 * weight and thrust. OnSimChanged parses the field text into simVelocity.
 */
using UnityEngine;

/// <summary>
/// UI menu that shows simulation related stuff
/// </summary>
public class UISimulationMenu : UIBuildMenu
{
	public UIInput velocityInput;
	public UILabel totalLiftLabel;
	public UILabel totalDragLabel;
	public UILabel totalWeightLabel;
	public UILabel totalThrustLabel;
	public float simVelocity;

	void Start()
	{
		velocityInput.value = "0.0";
	}

	void Update()
	{
		// only run if visible
		if (!this.isVisible)
		{
			return;
		}

		// update stats
		PlaneController plane = BuildController.Instance.planeController;
		if (plane != null)
		{
			foreach (PlaneComponent component in plane.combinedComponents)
			{
				// The simulated airflow runs only along the local z axis.
				component.localVelocity = new Vector3(0, 0, this.simVelocity);
			}
			this.totalLiftLabel.text = plane.totalLift.magnitude.ToString();
			this.totalDragLabel.text = plane.totalDrag.magnitude.ToString();
			this.totalWeightLabel.text = plane.totalWeight.magnitude.ToString();
			this.totalThrustLabel.text = plane.totalThrust.magnitude.ToString();
		}
	}

	public void OnSimChanged()
	{
		float simVelocity = 0f;
		// If the text does not parse, the previous simVelocity is kept.
		if (float.TryParse(this.velocityInput.value, out simVelocity))
		{
			this.simVelocity = simVelocity;
		}
	}
}
