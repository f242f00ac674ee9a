/*
 * Inspector panel of the plane builder. Selecting a plane, a part or an attachment fills one of
 * three sub-panels from that object. The matching On...Changed handler, wired to the UI, then
 * parses the fields back and writes them onto the same object. The last selection of each kind is
 * held in editPlane, editComponent and editAttachment, and each handler does nothing while its
 * field is null. Part handlers rebuild the part's mesh and then report through SaveChange to
 * BuildController. The attachment section can also pick another plane config from PlaneLoader's
 * list, which respawns the attachment on its plane.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIEditMenu : UIBuildMenu 
{
	/// <summary>
	/// Panel for plane-wide settings. Each non-null selection turns on its own root among
	/// planeRoot, componentRoot and attachmentRoot and turns off the other two, so one of them is
	/// shown at a time.
	/// </summary>
	public GameObject	planeRoot;
	public UIInput		planeNameInput;
	public UIInput		planeThrottleInput;
	public UIInput		planeYawInput;
	public UIInput		planePitchInput;
	public UIInput		planeRollInput;
	public UIInput		planeMaxYawInput;
	public UIInput		planeMaxPitchInput;
	public UIInput		planeMaxRollInput;
	public UILabel		planeTotalMassLabel;
	
	public GameObject	componentRoot;
	public UIInput				nameInput;
	/// <summary>
	/// Three fields each, read and written as index 0 = x, 1 = y, 2 = z; the same holds for
	/// rotInput, cogInput and the attachment arrays.
	/// </summary>
	public UIInput[]			posInput;
	public UIInput[]			rotInput;
	public UIInput[]			cogInput;
	public UIInput				massInput;
	public UIToggle				breakableToggle;
	/// <summary>
	/// Sub-panels inside componentRoot, one per part script. OnComponentSelected turns on each one
	/// whose script it finds, so a part carrying more than one script shows several.
	/// </summary>
	public GameObject	fuselageRoot;
	public UIInput				fuselageRadiusInput;
	public UIInput				fuselageLengthInput;
	public GameObject	wingRoot;
	public UIInput				wingWidthInput;
	public UIInput				wingDepthInput;
	public GameObject	aileronRoot;
	public UIInput				aileronSizeInput;
	public UIToggle				aileronLAToggle;
	public UIToggle				aileronRAToggle;
	public UIToggle				aileronElevatorToggle;
	public UIToggle				aileronRudderToggle;
	public GameObject	powerplantRoot;
	public UIInput				powerplantRadiusInput;
	public UIInput				powerplantLengthInput;
	public UIInput				powerplantThrustInput;
	public UIInput				powerplantPropSizeInput;
	public GameObject	landingGearRoot;
	public UIInput				landingGearHeightInput;
	
	public GameObject	attachmentRoot;
	public UILabel				attachmentNameLabel;
	public UIInput[]			attachmentPosInput;
	public UIInput[]			attachmentRotInput;
	public UIToggle				ftorToggle;
	public UIToggle				solToggle;
	public GameObject			attachmentPlaneListObj;
	public ScrollList			attachmentPlaneList;
	
	/// <summary>
	/// Current targets, each set by its own selection method and cleared only when that method gets
	/// null. Selecting a different kind leaves the others pointing at their old objects.
	/// </summary>
	private PlaneComponent	editComponent;
	private PlaneController	editPlane;
	private Attachment		editAttachment;
	
	//------------------------------------------
	//	SaveChange
	//------------------------------------------
	
	private void SaveChange()
	{
		// notify build controller
		BuildController.Instance.SaveChange();
	}
	
	//------------------------------------------
	//	OnComponentSelected
	//------------------------------------------
	
	public void OnComponentSelected(PlaneComponent component)
	{	
		// A null selection clears the target and hides the menu without touching the fields.
		if (component != null)
		{
			editComponent = component;
			planeRoot.SetActive(false);
			attachmentRoot.SetActive(false);
			componentRoot.SetActive(true);
			
			nameInput.value = editComponent.name;
			// Values are shown with float.ToString in the current culture, and the change handlers
			// read them back with float.Parse in that same culture.
			posInput[0].value = editComponent.transform.localPosition.x.ToString();
			posInput[1].value = editComponent.transform.localPosition.y.ToString();
			posInput[2].value = editComponent.transform.localPosition.z.ToString();
			// Unity reports euler angles in the range 0 to 360, so a rotation entered as -30 reads
			// back as 330 the next time the part is selected.
			rotInput[0].value = editComponent.transform.localEulerAngles.x.ToString();
			rotInput[1].value = editComponent.transform.localEulerAngles.y.ToString();
			rotInput[2].value = editComponent.transform.localEulerAngles.z.ToString();
			cogInput[0].value = editComponent.centerOfGravity.localPosition.x.ToString();
			cogInput[1].value = editComponent.centerOfGravity.localPosition.y.ToString();
			cogInput[2].value = editComponent.centerOfGravity.localPosition.z.ToString();
			massInput.value = editComponent.mass.ToString();
			breakableToggle.value = editComponent.isBreakable;
			
			// Each part script is looked up on its own, so every sub-panel is filled independently
			// and shown only when its script is present.
			Fuselage f = editComponent.GetComponent<Fuselage>();
			if (f != null)
			{
				fuselageRoot.SetActive(true);
				fuselageRadiusInput.value = f.radius.ToString();
				fuselageLengthInput.value = f.length.ToString();
			}
			else
				fuselageRoot.SetActive(false);

			Wing w = editComponent.GetComponent<Wing>();
			if (w != null)
			{
				wingRoot.SetActive(true);
				wingWidthInput.value = w.width.ToString();
				wingDepthInput.value = w.depth.ToString();
				
				// The aileron size field appears only for wings that have an aileron;
				// OnWingChanged reads it under the same condition.
				if (w.aileron != null)
				{
					aileronRoot.SetActive(true);
					aileronSizeInput.value = w.aileron.depth.ToString();
				}
				else
					aileronRoot.SetActive(false);
				
				// All four toggles are cleared first, so exactly one is set for the four listed
				// wing types and none for any other value.
				aileronLAToggle.value = false;
				aileronRAToggle.value = false;
				aileronElevatorToggle.value = false;
				aileronRudderToggle.value = false;
				
				switch (w.wingType)
				{
				case Wing.WingType.LeftAileron:
					aileronLAToggle.value = true;
					break;

				case Wing.WingType.RightAileron:
					aileronRAToggle.value = true;
					break;

				case Wing.WingType.Elevator:
					aileronElevatorToggle.value = true;
					break;

				case Wing.WingType.Rudder:
					aileronRudderToggle.value = true;
					break;
				}
			}
			else
			{
				wingRoot.SetActive(false);
				aileronRoot.SetActive(false);
			}
			
			Powerplant p = editComponent.GetComponent<Powerplant>();
			if (p != null)
			{
				powerplantRoot.SetActive(true);
				powerplantRadiusInput.value = p.radius.ToString();
				powerplantLengthInput.value = p.length.ToString();
				powerplantThrustInput.value = p.thrust.ToString();
				powerplantPropSizeInput.value = p.propSize.ToString();
			}
			else
				powerplantRoot.SetActive(false);

			LandingGear g = editComponent.GetComponent<LandingGear>();
			if (g != null)
			{
				landingGearRoot.SetActive(true);
				landingGearHeightInput.value = g.height.ToString();
			}
			else
				landingGearRoot.SetActive(false);
		
			Show();
		}
		else
		{
			editComponent = null;
			Hide();
		}
	}
	
	//------------------------------------------
	//	Update
	//------------------------------------------
	
	private void Update()
	{
		// Copies the name field to the plane every frame, so a rename shows at once without
		// waiting for OnPlaneChanged. editPlane is not cleared when a part or attachment is
		// selected, so this keeps writing the last text of the hidden plane name field.
		if (editPlane != null)
			editPlane.name = planeNameInput.value;
	}	
	
	//------------------------------------------
	//	OnPlaneSelected
	//------------------------------------------

	public void OnPlaneSelected(PlaneController plane)
	{	
		if (plane != null)
		{
			editPlane = plane;
			componentRoot.SetActive(false);
			attachmentRoot.SetActive(false);
			planeRoot.SetActive(true);
		
			planeNameInput.value = editPlane.name;
			planeThrottleInput.value = editPlane.throttleSpeed.ToString();
			planeYawInput.value = editPlane.yawSpeed.ToString();
			planePitchInput.value = editPlane.pitchSpeed.ToString();
			planeRollInput.value = editPlane.rollSpeed.ToString();
			planeMaxYawInput.value = editPlane.maxYaw.ToString();
			planeMaxPitchInput.value = editPlane.maxPitch.ToString();
			planeMaxRollInput.value = editPlane.maxRoll.ToString();
			
			planeTotalMassLabel.text = editPlane.totalMass.ToString();
			
			Show();
		}
		else
		{
			editPlane = null;
			Hide();
		}
	}
	
	//------------------------------------------
	//	OnAttachmentSelected
	//------------------------------------------

	public void OnAttachmentSelected(Attachment attachment)
	{	
		if (attachment != null)
		{
			editAttachment = null;
			componentRoot.SetActive(false);
			planeRoot.SetActive(false);
			attachmentRoot.SetActive(true);
			
			editAttachment = attachment;
			
			// Uses the same "name (url)" format as the entries of the plane list, so the label
			// matches what was picked there; without a controller it reads None.
			if (editAttachment.controller != null)
				attachmentNameLabel.text = string.Format("{0} ({1})", editAttachment.controller.config.name, editAttachment.controller.config.url); 
			else
				attachmentNameLabel.text = "None";
			
			attachmentPosInput[0].value = editAttachment.position.x.ToString();
			attachmentPosInput[1].value = editAttachment.position.y.ToString();
			attachmentPosInput[2].value = editAttachment.position.z.ToString();
			// Shown as euler angles derived from the stored quaternion, so the triple can differ
			// from the one typed in while giving the same orientation.
			attachmentRotInput[0].value = editAttachment.rotation.eulerAngles.x.ToString();
			attachmentRotInput[1].value = editAttachment.rotation.eulerAngles.y.ToString();
			attachmentRotInput[2].value = editAttachment.rotation.eulerAngles.z.ToString();

			// These two toggles are written back by their own handlers, not by
			// OnAttachmentChanged.
			ftorToggle.value = editAttachment.fullThrottleOnRelease;
			solToggle.value = editAttachment.spawnOnLoad;
			
			Show();
		}
		else
		{
			editAttachment = null;
			Hide();
		}
	}
	
	//------------------------------------------
	//	OnPlaneChanged
	//------------------------------------------
	
	public void OnPlaneChanged()
	{
		// float.Parse throws on text it cannot read, which stops the method and leaves the fields
		// before it updated. Unlike the part handlers, this handler does not call SaveChange.
		if (editPlane != null)
		{
			editPlane.name = planeNameInput.value;
			editPlane.throttleSpeed = float.Parse(planeThrottleInput.value);
			editPlane.yawSpeed = float.Parse(planeYawInput.value);
			editPlane.pitchSpeed = float.Parse(planePitchInput.value);
			editPlane.rollSpeed = float.Parse(planeRollInput.value);
			editPlane.maxYaw = float.Parse(planeMaxYawInput.value);
			editPlane.maxPitch = float.Parse(planeMaxPitchInput.value);
			editPlane.maxRoll = float.Parse(planeMaxRollInput.value);
		}
	}
	
	//------------------------------------------
	//	OnCommonChanged
	//------------------------------------------
	
	public void OnCommonChanged()
	{
		if (editComponent != null)
		{
			editComponent.name = nameInput.value;
			// Each group of fields is applied before the next is parsed, so a bad entry keeps the
			// changes made before it and skips SaveChange.
			float x = float.Parse(posInput[0].value);
			float y = float.Parse(posInput[1].value);
			float z = float.Parse(posInput[2].value);
			editComponent.transform.localPosition = new Vector3(x, y, z);
			x = float.Parse(rotInput[0].value);
			y = float.Parse(rotInput[1].value);
			z = float.Parse(rotInput[2].value);
			editComponent.transform.localEulerAngles = new Vector3(x, y, z);
			x = float.Parse(cogInput[0].value);
			y = float.Parse(cogInput[1].value);
			z = float.Parse(cogInput[2].value);
			editComponent.centerOfGravity.localPosition = new Vector3(x, y, z);
			float massValue = float.Parse(massInput.value);
			editComponent.mass = massValue;
			bool breakable = breakableToggle.value;
			editComponent.isBreakable = breakable;
			
			SaveChange();
		}
	}
	
	//------------------------------------------
	//	OnFuselageChanged
	//------------------------------------------
	
	public void OnFuselageChanged()
	{
		if (editComponent != null)
		{
			Fuselage f = editComponent.fuselage;
			if (f != null)
			{
				float radiusValue = float.Parse(fuselageRadiusInput.value);
				float lengthValue = float.Parse(fuselageLengthInput.value);
				f.radius = radiusValue;
				f.length = lengthValue;
				// The mesh is rebuilt from the new radius and length before SaveChange is called.
				f.RebuildMesh();
				
				SaveChange();
			}	
		}
	}
	
	//------------------------------------------
	//	OnWingChanged
	//------------------------------------------
	
	public void OnWingChanged()
	{
		if (editComponent != null)
		{
			Wing w = editComponent.wing;
			if (w != null)
			{
				float widthValue = float.Parse(wingWidthInput.value);
				float depthValue = float.Parse(wingDepthInput.value);
				w.width = widthValue;
				w.depth = depthValue;
				
				if (w.aileron != null)
				{
					float aileronSizeValue = float.Parse(aileronSizeInput.value);
					w.aileron.depth = aileronSizeValue;
				}
				
				// The toggles are checked in this order and each true one overwrites the last. If
				// Left and Rudder are both on, the wing becomes Rudder; with none on, wingType
				// keeps its value.
				if (aileronLAToggle.value)
					w.wingType = Wing.WingType.LeftAileron;

				if (aileronRAToggle.value)
					w.wingType = Wing.WingType.RightAileron;

				if (aileronElevatorToggle.value)
					w.wingType = Wing.WingType.Elevator;

				if (aileronRudderToggle.value)
					w.wingType = Wing.WingType.Rudder;

				w.RebuildMesh();
				
				SaveChange();
			}	
		}
	}
	
	//------------------------------------------
	//	OnPowerplantChanged
	//------------------------------------------
	
	public void OnPowerplantChanged()
	{
		if (editComponent != null)
		{
			Powerplant p = editComponent.powerplant;
			if (p != null)
			{
				float radiusValue = float.Parse(powerplantRadiusInput.value);
				float lengthValue = float.Parse(powerplantLengthInput.value);
				float thrustValue = float.Parse(powerplantThrustInput.value);
				float propSizeValue = float.Parse(powerplantPropSizeInput.value);
				p.radius = radiusValue;
				p.length = lengthValue;
				p.thrust = thrustValue;
				p.propSize = propSizeValue;
				p.RebuildMesh();
				
				SaveChange();
			}	
		}
	}
	
	//------------------------------------------
	//	OnLandingGearChanged
	//------------------------------------------
	
	public void OnLandingGearChanged()
	{
		if (editComponent != null)
		{
			LandingGear g = editComponent.landingGear;
			if (g != null)
			{
				float heightValue = float.Parse(landingGearHeightInput.value);
				g.height = heightValue;
				g.RebuildMesh();
				
				SaveChange();
			}	
		}
	}
	
	//------------------------------------------
	//	OnAttachmentChanged
	//------------------------------------------
	
	public void OnAttachmentChanged()
	{
		if (editAttachment != null)
		{
			float x = float.Parse(attachmentPosInput[0].value);
			float y = float.Parse(attachmentPosInput[1].value);
			float z = float.Parse(attachmentPosInput[2].value);
			editAttachment.position = new Vector3(x, y, z);
			x = float.Parse(attachmentRotInput[0].value);
			y = float.Parse(attachmentRotInput[1].value);
			z = float.Parse(attachmentRotInput[2].value);
			// The three entries are degrees, turned into the quaternion that Attachment stores by
			// Quaternion.Euler.
			editAttachment.rotation = Quaternion.Euler(new Vector3(x, y, z));			

			SaveChange();
		}
	}
	
	//------------------------------------------
	//	OnAttachmentFTORChanged
	//------------------------------------------
	
	public void OnAttachmentFTORChanged()
	{
		// Writes straight through on each toggle change. Neither this handler nor
		// OnAttachmentSOLChanged calls SaveChange.
		if (editAttachment != null)
			editAttachment.fullThrottleOnRelease = ftorToggle.value;
	}
	
	//------------------------------------------
	//	OnAttachmentSOLChanged
	//------------------------------------------

	public void OnAttachmentSOLChanged()
	{
		if (editAttachment != null)
			editAttachment.spawnOnLoad = solToggle.value;
	}
	
	//------------------------------------------
	//	OnAttachmentSelectPlaneClicked
	//------------------------------------------
	
	public void OnAttachmentSelectPlaneClicked()
	{
		// Fills the pop-up with one "name (url)" line per config in PlaneLoader's dictionary, in
		// the dictionary's enumeration order; an empty dictionary gives an empty list.
		attachmentPlaneListObj.SetActive(true);
		
		string[] sa = new string[PlaneLoader.Instance.configDict.Count];
		
		int i = 0;	
		foreach (KeyValuePair<string, PlaneConfig> pair in PlaneLoader.Instance.configDict)
		{
			sa[i] = string.Format("{0} ({1})", pair.Value.name, pair.Value.url); 
			i++;
		}
		
		attachmentPlaneList.SetTexts(sa);
	}
	
	//------------------------------------------
	//	OnAttachmentPlaneListSelectClicked
	//------------------------------------------
	
	public void OnAttachmentPlaneListSelectClicked()
	{
		if (editAttachment != null)
		{
			string s = attachmentPlaneList.GetSelection();
			attachmentNameLabel.text = s;
			// Takes the five characters before the last one, which is the url inside the brackets
			// when it is five characters long. For example, "Foo (abcde)" has length 11, so
			// Substring(5, 5) gives abcde.
			s = s.Substring(s.Length-6, 5);
			editAttachment.planeConfig = s;
			
			PlaneController plane = null;
			// An attachment that is already spawned is first released from the plane it hangs on,
			// and its GameObject is destroyed, so the new config replaces it instead of adding a
			// second one. plane and ctrl are read before the release so both stay usable after it.
			if (editAttachment.controller != null)
			{
				plane = editAttachment.controller.attachedTo;
				PlaneController ctrl = editAttachment.controller;
				// release the attachment
				plane.ReleaseAttachment(editAttachment.controller);
				// remove the attachment gameobject
				Destroy(ctrl.gameObject);
			}
			else
			{
				plane = BuildController.Instance.planeController;
			}
			
			// editAttachment, now carrying the new planeConfig, is passed to SpawnAttachment, and
			// OnEdit(true) is then called on the same plane.
			plane.SpawnAttachment(editAttachment);
			plane.OnEdit(true);
		}

		// The pop-up closes even when no attachment is selected.
		attachmentPlaneListObj.SetActive(false);
	}
	
	//------------------------------------------
	//	OnAttachmentPlaneListCancelClicked
	//------------------------------------------

	public void OnAttachmentPlaneListCancelClicked()
	{
		attachmentPlaneListObj.SetActive(false);
	}
}
