using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * Flight control class for the plane prefab.
 */
public class PlaneController : MonoBehaviour {
  public PlaneController attachedTo = null;
  public List<PlaneComponent> components;
  public List<PlaneComponent> combinedComponents;
  public Transform centerOfGravity;
  public Vector3 totalMoments;
  public float totalMass;
  public float altitudeSea;
  public float altitudeGround;
  public float currentPitch;
  public float currentRoll;
  public float currentYaw;
  public float currentThrottle;
  public float prevThrottle;
  public float currentBrakes;
  public bool processInput;

  public float gForce;

  public GameObject velocityRendererPrefab;
  LineRenderer velocityRenderer;

  // Used when we're creating a prefab, or when we're in edit mode.
  public bool inEditMode;

  public PlaneConfig config;

  public List<Aileron> tailElevator = new List<Aileron>();
  public List<Aileron> rudder = new List<Aileron>();
  public List<Aileron> leftAileron = new List<Aileron>();
  public List<Aileron> rightAileron = new List<Aileron>();
  public List<Powerplant> powerplants = new List<Powerplant>();
  public List<LandingGear> landingGear = new List<LandingGear>();

  public Vector3 totalLift = Vector3.zero;
  public Vector3 totalDrag = Vector3.zero;
  public Vector3 totalThrust = Vector3.zero;
  public Vector3 totalWeight = Vector3.zero;

  public float yawSpeed = 10.0f;
  public float pitchSpeed = 10.0f;
  public float rollSpeed = 10.0f;
  public float maxPitch = 30.0f;
  public float maxYaw = 30.0f;
  public float maxRoll = 30.0f;
  public float throttleSpeed = 10.0f;

  // drawing a debug line for velocity.
  public bool debugVelocity = true;
  public Vector3 velocity = Vector3.zero;
  public Vector3 windyVel = Vector3.zero;

  public List<Attachment> attachments = new List<Attachment>();

  void OnDestroy() {
    if (velocityRenderer != null) {
      Destroy(velocityRenderer.gameObject);
    }
  }

  void Start() {
    velocityRenderer = (Instantiate(velocityRendererPrefab) as GameObject).GetComponent<LineRenderer>();
  }

  /**
   * Compute the center of gravity for the entire plane / attachments.
   */
  void CalculateCOG() {
    // don't calculate the COG if we're in a child plane.
    // we'll let the parent take care of it.
    if (attachedTo != null) {
      // A carried plane has no rigidbody of its own. Its components are already in the carrier's
      // combinedComponents, added when it finished creation.
      return;
    }

    Vector3 parentPos = this.transform.position;
    totalMoments = Vector3.zero;
    totalMass = 0;
    foreach (PlaneComponent component in combinedComponents) {
      if (component != null) {
        // Moments are taken about this plane's own position, so the centre is parentPos minus
        // their mass-weighted mean. With mass 1 at x=2, mass 3 at x=-2 and the parent at 0, the
        // moments sum to 4 and the total mass is 4, which puts the centre at x=-1.
        totalMoments += (parentPos - component.centerOfGravity.position) * component.mass;
        totalMass += component.mass;
      }
    }
    // With zero total mass, the centre of gravity and the rigidbody keep whatever they had before.
    if (totalMass > 0) {
      Vector3 cog = parentPos - totalMoments / totalMass;
      centerOfGravity.position = cog;
      rigidbody.mass = totalMass;
      // use the centerofmass of the rigidbody if we're controlling the entire plane object.
      rigidbody.centerOfMass = centerOfGravity.localPosition;

      // next up, inertia tensor.
      Vector3 inertia = Vector3.one;
      // This value is passed by ref and is not reset between components, so each CalculateInertia
      // call starts from what the previous one left.
      Vector3 inertiaTensor = Vector3.one;
      foreach (PlaneComponent component in combinedComponents) {
        if (component != null) {
          component.CalculateInertia(ref inertiaTensor);
          Vector3 tensor = inertiaTensor;
          // inertia (taken from some definition of inertia online)
          Vector3 offset = component.centerOfGravity.position - centerOfGravity.position;
          float mag = offset.magnitude;
          // The offset term is mass / 12 * distance squared, added equally to all three axes. Mass
          // 12 at 2 m from the centre adds 4 per axis.
          float inertiaFloat = (component.mass / 12.0f) * Mathf.Pow(mag, 2);
          tensor.x += inertiaFloat;
          tensor.y += inertiaFloat;
          tensor.z += inertiaFloat;
          inertia += tensor;
        }
      }
      if (inertia.magnitude > 0) {
        rigidbody.inertiaTensor = new Vector3(inertia.x, inertia.y, inertia.z);
      }
    }
  }

  /**
   * Setup this plane's components.
   */
  public void SetupComponents() {
    leftAileron.Clear();
    rightAileron.Clear();
    tailElevator.Clear();
    rudder.Clear();
    powerplants.Clear();
    landingGear.Clear();
    foreach(PlaneComponent component in components) {
      if (component.wing != null) {
        switch(component.wing.wingType) {
        case Wing.WingType.Normal:
          break;
        case Wing.WingType.LeftAileron:
          leftAileron.Add(component.wing.aileron);
          break;
        case Wing.WingType.RightAileron:
          rightAileron.Add(component.wing.aileron);
          break;
        case Wing.WingType.Elevator:
          tailElevator.Add(component.wing.aileron);
          break;
        case Wing.WingType.Rudder:
          rudder.Add(component.wing.aileron);
          break;
        }
      }
      if (component.powerplant != null && !powerplants.Contains(component.powerplant)) {
        powerplants.Add(component.powerplant);
      }
      if (component.landingGear != null && !landingGear.Contains(component.landingGear)) {
        landingGear.Add(component.landingGear);
      }
    }
  }

  /**
   * Process input from our input controller.
   */
  void ProcessInput() {
    // this allows us to cut our throttle off if we use the max throttle decrease.
    float throttle = Singleton<InputController>.Instance.GetThrottle();
    // While the throttle is above zero, it is clamped at 0, so pulling back stops at idle instead
    // of going into reverse.
    if (currentThrottle > 0) {
      currentThrottle += throttle * throttleSpeed * Time.deltaTime;
      currentThrottle = Mathf.Clamp(currentThrottle, 0 ,1);
    } else if(currentThrottle < 0 || (currentThrottle == 0 && prevThrottle == 0)) {
      currentThrottle += throttle * throttleSpeed * Time.deltaTime;
      currentThrottle = Mathf.Clamp(currentThrottle, -1 ,1);
    }
    // This stores the raw input, not the throttle value. The zero test above relies on that.
    prevThrottle = throttle;
    currentBrakes = Singleton<InputController>.Instance.GetBrakes();

    float yaw = Singleton<InputController>.Instance.GetYaw();
    float yawChange = 0;
    if (yaw != 0) {
      yawChange = yaw * yawSpeed * Time.deltaTime;
    } else {
      // With no yaw input, the rudder recentres at twice the input rate. The step is capped at the
      // remaining angle so it lands on zero: speed 10 and a 0.02 s step give 0.4, and a yaw of 0.3
      // takes a step of -0.3. At zero this cap also cancels Mathf.Sign(0) = 1.
      float sign = -Mathf.Sign(currentYaw) * yawSpeed * 2 * Time.deltaTime;
      if (Mathf.Abs(sign) > Mathf.Abs(currentYaw)) {
        sign = -currentYaw;
      }
      yawChange = sign;
    }
    currentYaw = Mathf.Clamp(currentYaw + yawChange, -maxYaw, maxYaw);

    float pitch = Singleton<InputController>.Instance.GetPitch();
    float pitchChange = 0;
    if (pitch != 0) {
      pitchChange = pitch * pitchSpeed * Time.deltaTime;
    }
    // Pitch has no recentring. It holds its last value until new input moves it.
    currentPitch = Mathf.Clamp(currentPitch + pitchChange, -maxPitch, maxPitch);

    float roll = Singleton<InputController>.Instance.GetRoll();
    float rollChange = 0;
    if (roll != 0) {
      rollChange = roll * rollSpeed * Time.deltaTime;
    } else {
      float sign = -Mathf.Sign(currentRoll) * rollSpeed * 2 * Time.deltaTime;
      if (Mathf.Abs(sign) > Mathf.Abs(currentRoll)) {
        sign = -currentRoll;
      }
      rollChange = sign;
    }
    currentRoll = Mathf.Clamp(currentRoll + rollChange, -maxRoll, maxRoll);
  }

  /**
   * Calculate inputs that are to be used in physics.
   */
  void CalculateInputs() {
    // throttle
    foreach (Powerplant powerplant in powerplants) {
      if (powerplant != null) {
        powerplant.throttle = currentThrottle;
      }
    }

    // braking.
    float brakeTorque = currentBrakes * 2000.0f;
    foreach (LandingGear lg in landingGear) {
      if (lg != null && lg.wheel != null) {
        // A setting of 0.5 gives 1000.
        lg.wheel.brakeTorque = brakeTorque;
      }
    }

    // yaw
    if (currentYaw != 0) {
      for (int i = 0; i < rudder.Count; i++) {
        if (rudder[i] != null) {
          rudder[i].transform.localEulerAngles = new Vector3(currentYaw, rudder[i].transform.localEulerAngles.y, rudder[i].transform.localEulerAngles.z);
        }
      }
    }

    // pitch
    if (currentPitch != 0) {
      for (int i = 0; i < tailElevator.Count; i++) {
        if (tailElevator[i] != null) {
          // The elevator is driven with the opposite sign to the pitch value.
          tailElevator[i].transform.localEulerAngles = new Vector3(-currentPitch, tailElevator[i].transform.localEulerAngles.y, tailElevator[i].transform.localEulerAngles.z);
        }
      }
    }

    // roll
    if (currentRoll != 0) {
      for (int i = 0; i < leftAileron.Count; i++) {
        if (leftAileron[i] != null) {
          leftAileron[i].transform.localEulerAngles = new Vector3(currentRoll, leftAileron[i].transform.localEulerAngles.y, leftAileron[i].transform.localEulerAngles.z);
        }
      }
      for (int i = 0; i < rightAileron.Count; i++) {
        if (rightAileron[i] != null) {
          // The right aileron takes the opposite sign to the left one, so the two deflect against
          // each other and roll the plane.
          rightAileron[i].transform.localEulerAngles = new Vector3(-currentRoll, rightAileron[i].transform.localEulerAngles.y, rightAileron[i].transform.localEulerAngles.z);
        }
      }
    }
  }

  /**
   * Update is called once per frame
   */
  void Update () {
    if (inEditMode) {
      // In edit mode the COG marker is shown only on the top-level plane, since only it computes
      // one.
      centerOfGravity.gameObject.SetActive(attachedTo == null);
    } else {
      centerOfGravity.gameObject.SetActive(false);
      if (processInput) {
        ProcessInput();
      }
      CalculateInputs();
    }
	}

  /**
   * Update with rigidbody.
   */
  void FixedUpdate() {
    float delta = Time.fixedDeltaTime;
    Rigidbody parentBody = GetRigidbody();
    if (parentBody != null) {
      velocity = parentBody.velocity;

      // do attachments and temporary children first, so we can have correct COG.
      for (int i = 0; i < attachments.Count; i++) {
        if (attachments[i].controller != null) {
          attachments[i].controller.transform.localPosition = attachments[i].position;
          attachments[i].controller.transform.localRotation = attachments[i].rotation;
        }
      }

      CalculateCOG();

      // calculate each component.
      foreach (PlaneComponent component in components) {
        if (component != null) {
          // Components are calculated even in edit mode. Forces are applied only outside it.
          component.Calculate(delta);
        }
      }

      // if not at design time, apply forces.
      if (!inEditMode) {
        foreach (PlaneComponent component in components) {
          if (component != null) {
            component.ApplyForces(parentBody);
          }
        }
      }

      //// be sure to include all components in GUI.
      totalLift = Vector3.zero;
      totalDrag = Vector3.zero;
      totalWeight = Vector3.zero;
      totalThrust = Vector3.zero;
      foreach(var component in combinedComponents) {
        if (component != null) {
          totalWeight += component.weight;
          totalDrag += component.drag;
          if (component.wing != null) {
            totalLift += component.wing.lift;
          }
          if (component.powerplant != null) {
            totalThrust += component.powerplant.power;
          }
        }
      }

      // This is lift magnitude over weight magnitude, signed by lift's vertical direction: 20000
      // up against 10000 gives 2. Zero total weight gives infinity or NaN rather than an
      // exception.
      gForce = (totalLift.magnitude / totalWeight.magnitude) * Mathf.Sign(totalLift.y);

      altitudeSea = centerOfGravity.transform.position.y;

      Ray groundRay = new Ray(centerOfGravity.transform.position, Vector3.down * 1);
      RaycastHit information;
      if (Physics.Raycast(groundRay, out information, Mathf.Infinity, 1 << LayerMask.NameToLayer("Ground"))) {
        // A miss leaves the previous ground altitude unchanged. Only colliders on the "Ground"
        // layer count.
        altitudeGround = information.distance;
      }
    }
  }

  void LateUpdate() {
    if (debugVelocity) {
      velocityRenderer.gameObject.SetActive(true);
      velocityRenderer.SetPosition(0, centerOfGravity.position);
      velocityRenderer.SetPosition(1, centerOfGravity.position + velocity);
    } else {
      velocityRenderer.gameObject.SetActive(false);
    }
  }

  /**
   * Remove a component.
   */
  public void RemoveComponent(PlaneComponent component) {
    components.Remove(component);
    combinedComponents.Remove(component);

    if (component.wing != null && component.wing.aileron != null) {
      tailElevator.Remove(component.wing.aileron);
      leftAileron.Remove(component.wing.aileron);
      rightAileron.Remove(component.wing.aileron);
      rudder.Remove(component.wing.aileron);
    }
    if (component.powerplant != null) {
      powerplants.Remove(component.powerplant);
    }
    if (component.landingGear != null) {
      landingGear.Remove(component.landingGear);
    }
  }

  /**
   * Component says its time to retire it's friends.
   */
  public void OnBreak(PlaneComponent component) {
    if (!inEditMode) {
      // first, release any attachments we had.
      if (attachedTo != null) {
        attachedTo.ReleaseAttachment(this);
        return;
      } else {
        // Releasing keeps each entry in the list with its controller nulled, so indices stay valid
        // during this loop.
        for (int i = 0; i < attachments.Count; i++) {
          ReleaseAttachment(i);
        }
      }

      RemoveComponent(component);
      // The broken component and everything under it move into a new plane that flies on its own.
      GameObject go = Instantiate(Singleton<PlaneCreator>.Instance.planePrefab,
          component.transform.position,
          component.transform.rotation) as GameObject;
      component.transform.parent = go.transform;
      PlaneComponent[] tempComponents = component.GetComponentsInChildren<PlaneComponent>();
      for (int i = 0; i < tempComponents.Length; i++) {
        components.Remove(tempComponents[i]);
        combinedComponents.Remove(tempComponents[i]);
        go.GetComponent<PlaneController>().AddComponent(tempComponents[i]);
      }
      go.GetComponent<PlaneController>().SetupComponents();
      go.GetComponent<PlaneController>().CalculateCOG();
      // VelocityChange ignores mass, so the wreck gets breakVelocity whatever it weighs.
      go.rigidbody.AddForce(component.breakVelocity, ForceMode.VelocityChange);
      Singleton<AirTrafficController>.Instance.AddDumbController(go.GetComponent<PlaneController>());
      go.GetComponent<PlaneController>().debugVelocity = debugVelocity;

      // make sure the component reflects the remainder pieces it has.
      // need to do this for UI elements.
      SetupComponents();
      // triggers a recaclculation.
      this.gameObject.SetActive(false);
      this.gameObject.SetActive(true);

      if (components.Count == 0) {
        Singleton<AirTrafficController>.Instance.Remove(this);
      }
    }
  }

  /**
   * Toggle the debug bolean for this plane and all of its attachments.
   */
  public void ToggleDebug() {
    debugVelocity = !debugVelocity;
    foreach (PlaneComponent component in components) {
      component.ToggleDebug();
    }
    for (int i = 0; i < attachments.Count; i++) {
      if (attachments[i].controller != null) {
        attachments[i].controller.ToggleDebug();
      }
    }
  }

  /**
   * Toggle whether we should process input or not.
   */
  public void ToggleInput(bool process) {
    processInput = process;
  }

  /**
   * Release a plane config attachment.
   */
  public bool ReleaseAttachment(int index) {
    bool ret = false;
    if (index < attachments.Count && attachments[index].controller != null) {
      PlaneController controller = attachments[index].controller;
      attachments[index].controller = null;
      // The parent link is cleared before the rigidbody is added. GetRigidbody prefers the plane's
      // own body either way, but the carrier's COG should no longer include this plane.
      controller.attachedTo = null;
      controller.gameObject.transform.parent = null;
      // adding a rigidbody forces the plane to be recognized as a flyer.
      Rigidbody rb = controller.gameObject.AddComponent<Rigidbody>();
      rb.useGravity = false;
      rb.angularDrag = 0;
      rb.drag = 0;
      // The released plane starts with the carrier's velocity rather than from rest.
      rb.velocity = velocity;
      // just have the child plane worry about itself to keep our COG calculations correct.
      foreach (PlaneComponent component in controller.combinedComponents) {
        // The carrier stops counting the released plane's mass. ReleaseSubAttachment below does
        // the same one level further up.
        combinedComponents.Remove(component);
      }
      controller.SetupComponents();
      controller.gameObject.SetActive(false);
      controller.gameObject.SetActive(true);

      ret = true;

      // if we had an attachedTo, be sure to tell that our child connection has been released.
      if (attachedTo != null) {
        attachedTo.ReleaseSubAttachment(controller);
      }

      // fullThrottleOnRelease is read from the entry, which stays in the list with a null
      // controller and can be respawned later.
      if (attachments[index].fullThrottleOnRelease) {
        controller.currentThrottle = 1;
      }
    }

    return ret;
  }
  
  /**
   * Release a pc from an attachment.
   */
  public void ReleaseAttachment(PlaneController controller) {
    for (int i = 0; i < attachments.Count; i++) {
      if (attachments[i].controller == controller) {
        ReleaseAttachment(i);
        break;
      }
    }
  }

  /**
   * Release all attachments.
   */
  public void ReleaseAllAttachments() {
    for (int i = 0; i < attachments.Count; i++) {
      ReleaseAttachment(i);
    }
  }

  /**
   * Release a plane that we had as an attachment.
   */
  public void ReleaseSubAttachment(PlaneController controller) {
    foreach (PlaneComponent component in controller.combinedComponents) {
      combinedComponents.Remove(component);
    }
  }

  /**
   * Release this controller from whatever thing it was connected to.
   */
  public void ReleaseSelf() {
    if (attachedTo != null) {
      attachedTo.ReleaseAttachment(this);
    }
  }

  /**
   * Add a new attachment.
   */
  public void AddAttachment(Attachment attachment) {
    attachments.Add(attachment);
  }

  /**
   * Spawn plane attachment.
   */
  public void SpawnAttachment(Attachment attachment) {
    if (attachment.controller == null) {
      GameObject go = Singleton<PlaneCreator>.Instance.CreatePlane(attachment.planeConfig, Vector3.zero, Vector3.zero);
      if (go != null) {
        // no rigidbody!
        Destroy(go.rigidbody);
        go.transform.parent = transform;
        PlaneController pc = go.GetComponent<PlaneController>();
        attachment.controller = pc;
        pc.attachedTo = this;
      }
    }
  }

  /**
   * Spawn an attachment at a certain spot.
   */
  public void SpawnAttachment(int index) {
    if (index < attachments.Count) {
      SpawnAttachment(attachments[index]);
    }
  }

  /**
   * Spawn all attachments.
   */
  public void SpawnAllAttachments() {
    for (int i = 0; i < attachments.Count; i++) {
      if (attachments[i].controller == null) {
        SpawnAttachment(attachments[i]);
      }
    }
  }

  /**
   * Add a component.
   */
  public void AddComponent(PlaneComponent component) {
    // Role lists such as powerplants and ailerons are not updated here. SetupComponents must be
    // called afterwards, as OnBreak does.
    components.Add(component);
    combinedComponents.Add(component);
    component.controller = this;
  }

  /**
   * Called when the plane should be edited or not.
   */
  public void OnEdit(bool edit) {
    inEditMode = edit;
    // go down the path.
    for (int i = 0; i < attachments.Count; i++) {
      if (attachments[i].controller != null) {
        attachments[i].controller.OnEdit(edit);
      }
    }
  }

  /**
   * Destroy this attachment and the controller (if it was spawned).
   */
  public void DestroyAttachment(Attachment attachment) {
    if (attachment.controller != null) {
      // first, unattach from our pc.

      PlaneController pc = attachment.controller;
      ReleaseAttachment(pc);
      Destroy(pc.gameObject);
    }
    attachments.Remove(attachment);
  }

  /**
   * When a new attachment finishes its creation, we need to make sure that
   * our COG calculation includes the pc.
   */
  public void OnAttachmentCreationComplete(PlaneController pc) {
    // if this is a direct child of us, then we've just added a new child.
    // if it's an indirect child, just pass it up the chain.
    if (pc.attachedTo == this) {
      // this is a plane we directly added.
      // set the various physics vars.
      foreach (PlaneComponent component in pc.components) {
        component.immuneToBreak = true;
        component.localVelocity = velocity;
        component.prevPosition = component.transform.position;
      }
      if (Singleton<AirTrafficController>.Instance != null) {
        Singleton<AirTrafficController>.Instance.AddController(pc);
      }
    }

    // This runs at every level of the chain, so the top plane's combinedComponents holds every
    // descendant's components for its COG.
    combinedComponents.AddRange(pc.components);
    // This pushes the current edit mode down to the new child.
    OnEdit(inEditMode);
    if (attachedTo != null) {
      attachedTo.OnAttachmentCreationComplete(pc);
    }
  }

  /**
   * This controller is done.
   */
  public void OnCreationComplete() {
    // let them know.
    if (attachedTo != null) {
      attachedTo.OnAttachmentCreationComplete(this);
    }

    OnEdit(inEditMode);
    // Attachments are spawned only in edit mode.
    if (inEditMode) {
      SpawnAllAttachments();
    }
  }

  /**
   * Attempt to get an attachment with a certain controller.
   */
  public Attachment GetAttachment(PlaneController controller) {
    // The last matching entry wins. The result is null when none match, and passing null finds an
    // empty slot.
    Attachment attachment = null;
    for (int i = 0; i < attachments.Count; i++) {
      if (attachments[i].controller == controller) {
        attachment = attachments[i];
      }
    }
    return attachment;
  }

  /**
   * Get a rigidbody for all of our components to use.
   */
  public Rigidbody GetRigidbody() {
    if (rigidbody != null) {
      return rigidbody;
    }
    // A carried plane uses the nearest ancestor's body. With none up the chain, FixedUpdate does
    // nothing for this plane.
    if (attachedTo != null) {
      return attachedTo.GetRigidbody();
    }
    return null;
  }
}
