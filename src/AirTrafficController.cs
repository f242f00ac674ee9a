/*
 * Keeps the registry of planes in the scene and which one the player steers. Controllable planes
 * live in controllers, and currentIndex picks the current one. dumbControllers holds planes that
 * are only tracked for cleanup and immunity. Create builds a plane through PlaneCreator, registers
 * it and its attachment controllers, hands input to index 0 and aims the fly and orbit cameras at
 * it. Switching planes turns input off on the old plane before the index changes.
 */
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;

public class AirTrafficController : Singleton<AirTrafficController> {

	public List<PlaneController> controllers;
	public List<PlaneController> dumbControllers;
	public int currentIndex;

	public FlyCamera flyCamera;
	public OrbitCamera orbitCamera;
	public PlaneController currentController
	{
		get
		{
			// Returns null rather than throwing when the index is past the end, for example after
			// ClearExisting empties the list.
			return controllers.Count > currentIndex ? controllers[currentIndex] : null;
		}
	}

	void Start()
	{
		
	}

	
	public void ClearExisting()
	{
		foreach(var controller in controllers)
			Object.Destroy(controller.gameObject);

		controllers.Clear();

		foreach(var controller in dumbControllers)
			Object.Destroy(controller.gameObject);

		dumbControllers.Clear();
		
	}

	public void Remove(PlaneController controller)
	{
		controllers.Remove(controller);
		dumbControllers.Remove(controller);
		Destroy(controller.gameObject);
	}

	public GameObject Create(PlaneConfig config, Vector3 position, Vector3 rotation)
	{
		GameObject obj = PlaneCreator.Instance.CreatePlane(config.url, position, rotation);
		if(obj != null)
		{
			PlaneController controller = obj.GetComponent<PlaneController>();
			controllers.Add(controller);

			// Attached planes with their own controller are added after the parent, so
			// NextController can cycle to them.
			for(int i = 0; i < controller.attachments.Count; i++)
			{
				if(controller.attachments[i].controller != null)
					controllers.Add(controller.attachments[i].controller);
			}

			// Index 0 is the first registered entry, which is not the new plane if others were
			// already in the list.
			SetController(0);

			// Invariant culture keeps a dot as the decimal point, so the comma-separated triple
			// stays parseable in any locale.
			PlayerPrefs.SetString("lastConfig.position", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", position.x, position.y, position.z));
			PlayerPrefs.SetString("lastConfig.rotation", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}",rotation.x, rotation.y, rotation.z));
		}

		return obj;
		
	}

	public void AddController(PlaneController controller)
	{
		if(!controllers.Contains(controller))
			controllers.Add(controller);
	}

	public void SetController(int index)
	{

		if(currentController != null)
			currentController.ToggleInput(false);

		currentIndex = index;

		if(currentController != null)
		{
			currentController.ToggleInput(true);
			UpdateCameras();
		}
	}

	public void NextController()
	{
		if(currentController != null)
			currentController.ToggleInput(false);

		if(controllers.Count > 0)
		{
			// Wraps past the end: with 3 controllers, index 2 steps to 0.
			currentIndex++;
			if(currentIndex >= controllers.Count)
				currentIndex = 0;
			
			currentController.ToggleInput(true);
			UpdateCameras();
		}
	}

	void UpdateCameras()
	{
		if(currentController != null && flyCamera != null && orbitCamera != null)
		{
			flyCamera.controller = currentController;
			orbitCamera.cameraSubject = currentController.transform;
		}
	}

	public void SwitchCamera()
	{
		if(flyCamera.gameObject.activeSelf)
		{
			orbitCamera.gameObject.SetActive(true);
			flyCamera.gameObject.SetActive(false);
		}
		else
		{
			orbitCamera.gameObject.SetActive(false);
			flyCamera.gameObject.SetActive(true);
		}
	}

	public void AddDumbController(PlaneController controller)
	{
		this.dumbControllers.Add(controller);
	}

	public PlaneController[] GetActiveControllers()
	{
		return this.controllers.ToArray();
	}

	public void SetImmunity()
	{
		// Marks every component of both controlled and dumb planes as unbreakable.
		foreach(var controller in controllers)
		{
			foreach(var component in controller.combinedComponents)
			{
				component.immuneToBreak = true;
			}
		}

		foreach(var controller in dumbControllers)
		{
			foreach(var component in controller.combinedComponents)
			{
				component.immuneToBreak = true;
			}
		}
	}
}
