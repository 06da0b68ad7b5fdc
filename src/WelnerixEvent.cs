/*
 * Controls one scene character. At Start it syncs its class templates with the shared database,
 * builds trigger detectors, binds skills and owned items, applies equipped items and fires
 * OnStart. Each frame, Update (3D, through a NavMeshAgent and ThirdPersonCharacter) and
 * FixedUpdate (2D) do one of three things: read player axes, chase target until an arrival test
 * clears it, or, when SM_States[0] holds state 1, hand the next path element over as the target.
 * ragdolltype is a three-value state: 0 is animated, 1 is ragdoll, 2 is blending back. SetRagdoll
 * switches between them, and RagdollLateUpdate eases the body from the stored ragdoll pose back to
 * the animation. LateUpdate also keeps the object menu and TextObject at the object's screen
 * position.
 */
namespace Welnerix {
using UnityEngine; 
using System.Collections; 
using System.Collections.Generic;	
[System.Serializable]
public class WelnerixEvent : WelnerixObjCommon 
{
	public Transform target;
	public Transform target2d;
	
	public WelnerixPath path;
	public int pathElement;
	/// <summary>
	/// The destination is re-sent only when the target has moved farther than this from targetPos,
	/// so small target movement does not re-issue SetDestination every frame.
	/// </summary>
	public float targetChangeTolerance = 0.8f;

	
	Vector3 targetPos;
	Vector2 targetPos2D;
	/// <summary>
	/// secmag is the distance to target at the last arrival sample and sectime is the time of that
	/// sample; samples are taken at most every 0.5 s.
	/// </summary>
	float secmag, sectime;
	
	bool walkByDefault = false;
	Vector3 lookPos;
	
	Transform cam;                  // A reference to the main camera in the scenes transform
	Vector3 camForward;             // The current forward direction of the camera
	Vector3 move;
	bool jump;
	
	bool lookInCameraDirection = true;
	GameObject temptarget;

	public int ragdolltype;
	Animator animator;

	public float acceleration = 2;
	public float deceleration = 60;
	
	private void Awake() 
	{
	    // SM_States[0] is indexed directly by Update and SetState, so at least one entry must
	    // exist before those run.
	    if(SM_States.Count == 0)
		{
			SM_States.Add(new EvNode());
		}

		if(startoptions == 0)
		{
			objtype = ObjType.Person;
			if(TextObject != null) TextObject.SetActive(false);
			CallEvent("OnAwake", "");
		}
	}

	public NavMeshAgent agent { get; private set; }           
	public ThirdPersonCharacter character { get; private set; } 
	public PlatformerCharacter2D character2d { get; private set; } 
	
	private void Start()
	{		
		pv = WelnerixCommon.Instance;
		for(int i = 0 ; i < classTemplates.Count; i++)
		{
			WelnerixCTemplate uCTempl = classTemplates[i];
			if(uCTempl != null)
			{
				UpdateTemplates(uCTempl);
			}
		}

		// Templates above are refreshed on every Start, but everything below runs only while
		// startoptions is still 0.
		if(startoptions == 1) return;
		startoptions = 1;

		SetWelnerixInternalValues("this", this);
		SetWelnerixInternalValues("LastDetectPerson", null);
		
		if(pv.MenuForObject != null)
		 	pv.MenuForObject.SetActive(false);
		


		
		agent = GetComponentInChildren<UnityEngine.NavMeshAgent>();            
		character2d = GetComponent<PlatformerCharacter2D>();             
		character = GetComponent<ThirdPersonCharacter>();             
		
		animator = GetComponent<Animator>();
	
		for(int i = 0; i < Detectors.Count; i++)
		{
			// Only detectors without an object get one. Its child sits at v3_value added in world
			// space, so the offset does not follow the character's rotation.
			if(Detectors[i].go_value == null)
			{
				Detectors[i].go_value  = new GameObject("Detector_" + Detectors[i].varname); 
				Detectors[i].go_value.transform.parent = this.transform;
				Detectors[i].go_value.transform.position = this.transform.position + Detectors[i].v3_value;
				Detectors[i].go_value.transform.rotation = this.transform.rotation;
				Detectors[i].go_value.layer = gameObject.layer;		
				// A kinematic rigidbody lets the trigger sphere report contacts without being
				// pushed by physics; the sphere's radius is f_value.
				Rigidbody rBody = (Rigidbody)Detectors[i].go_value.AddComponent( typeof( Rigidbody ) );
				rBody.isKinematic = true;
				SphereCollider sCollider = (SphereCollider)Detectors[i].go_value.AddComponent( typeof( SphereCollider ) );
				sCollider.isTrigger = true;
				sCollider.radius = Detectors[i].f_value;
				WelnerixDetect ad = (WelnerixDetect)Detectors[i].go_value.AddComponent( typeof( WelnerixDetect ) );
				ad.ae = this;
				ad.detector = Detectors[i].varname;			
			}
		}
		
		// Each skill reference whose id matches a database skill is swapped for the database
		// instance. A slot of zero or more also places it in that inventory slot, with Owner set
		// to this first.
		foreach(WelnerixSkill ask in pv.welnerixDB.skills)
		{
			for(int s = 0; s < Skills.Count; s++)
			{
				if(Skills[s].skill.id == ask.id)
				{
					Skills[s].skill = ask;
					if(Skills[s].slot >= 0)
					{
						WelnerixCommon.Instance.GetComponent<WelnerixInventory>().Owner = this;
						WelnerixCommon.Instance.GetComponent<WelnerixInventory>().SetSkillInSlot(Skills[s].slot, Skills[s]);
					}
				}
			}
		}
		
		for(int i = 0 ; i < Items.Count; i++)
		{
			if(Items[i].o_value != null)
			{
				Items[i].o_value.SetWelnerixInternalValues("Owner", this);			
			}
		}
		for(int i = 0 ; i < EquipmentSlots.Count; i++)
		{
			if(EquipmentSlots[i].o_value != null)
			{
				// Items that are already in equipment slots are applied at start, each with its own
				// Keywords so it releases none of the others.
				UseItem(EquipmentSlots[i].o_value, EquipmentSlots[i].o_value.Keywords, 0);
			}
		}
			

		RagdollStart();
		CallEvent("OnStart", "");
	}
	
	
	private void OnInvokeRepeating1()
	{
		if(!this.gameObject.activeSelf) return;
		// The three OnInvokeRepeating methods differ only in this number: each fires every
		// repeating event whose repeat_nr equals it.
		int nmb = 1;
		for(int j = 0; j < Events.Count; j++)
		{	
			if(Events[j].repeat)
			{			
				if(Events[j].repeat_nr == nmb)
				{
					CallEvent(Events[j].Name, "");
				}
			}
		}
	}
	private void OnInvokeRepeating2()
	{
		if(!this.gameObject.activeSelf) return;
		int nmb = 2;
		for(int j = 0; j < Events.Count; j++)
		{	
			if(Events[j].repeat)
			{			
				if(Events[j].repeat_nr == nmb)
				{
					CallEvent(Events[j].Name, "");
				}
			}
		}		
	}
	private void OnInvokeRepeating3()
	{
		if(!this.gameObject.activeSelf) return;
		int nmb = 3;
		for(int j = 0; j < Events.Count; j++)
		{	
			if(Events[j].repeat)
			{			
				if(Events[j].repeat_nr == nmb)
				{
					CallEvent(Events[j].Name, "");
				}
			}
		}		
	}
	
	private void CallEventOff(string eve)
	{
		if(!this.gameObject.activeSelf) return;
		for(int j = 0; j < Events.Count; j++)
		{	
			if(Events[j].repeat)
			{			
				if(Events[j].Name == eve)
				{
				// The cancelled method is named from the event's repeat number, so every event
				// sharing that number stops firing too; repeat_nr 0 then marks this event as not
				// scheduled.
				CancelInvoke("OnInvokeRepeating" + Events[j].repeat_nr);
				Events[j].repeat_nr = 0;
				}
			}
		}
	}
	
	
	

    /// <summary>
    /// Clears the chase target only for objects with a 3D or 2D character component; with neither,
    /// target is left as it is.
    /// </summary>
    public void StopMove()
    {
        if (character != null)
		{
			target = null;
			secmag = 0;
		}
			
        if (character2d != null)
		{		
			target2d = null;	
			target = null;
			secmag = 0;
		}
    }

	void FixedUpdate () 
	{		
        if(agent && !agent.enabled) return;

		if(character2d != null)
		{
			if(target != null)
			{
				int dest = 1;
				// Arrival test, sampled every 0.5 s: the chase ends when the distance is under
				// closeMeters and has shrunk by less than closeMeters since the last sample. With
				// closeMeters 2, going from 5 to 1.5 keeps moving (1.5 is not above 3), while 1.8
				// to 1.5 stops. After secmag is reset to 0, being within range is enough.
				if(Time.time > sectime + 0.5f) 
				{
					sectime = Time.time;			
					if((transform.position - target.position).magnitude < closeMeters)
					{
						if( (transform.position - target.position).magnitude > secmag - closeMeters )
						{
							dest = 0;			
						}
					}							
					secmag = (transform.position - target.position).magnitude;	
				}
				
				if(dest == 1)
				{
					if((target.position - targetPos).magnitude > targetChangeTolerance)
					{
						targetPos = target.position;
					}
				}
				
				if(dest == 1)
				{
					// The full distance is used, signed negative when the target lies to the left,
					// so a target 4 units left gives -4. Inside 1.5 units no move is sent.
					float deltax2 = (transform.position - target.position).magnitude;
					if(transform.position.x > target.position.x) deltax2 = - deltax2;
					
					if(Mathf.Abs(deltax2) > 1.5f)
					{
						character2d.Move2(deltax2, false, false);
					}
				}
				else
				{
					secmag = 0;
					target = null;
				}
					
			}
			else if(gameObject.tag == "Player")
			{
				// A positive vertical axis crouches the 2D player, and the horizontal axis drives
				// it.
				bool crouch = false;
				if(CrossPlatformInput.CrossPlatformInputManager.GetAxis ("Vertical") > 0)
					crouch = true;
				float h = CrossPlatformInput.CrossPlatformInputManager.GetAxis ( "Horizontal" );
				
				character2d.Move(h, false, crouch);
			}
			
		}

	}

	void Update()
	{
		// Runs before the agent check, so it still updates while a ragdoll has the agent disabled.
		UpdateGun();

        if(agent && !agent.enabled) return;

		if(character != null)
		{
			float h = 0;
			float v = 0;

			if(gameObject.tag == "Player")
			{
				h = CrossPlatformInput.CrossPlatformInputManager.GetAxis("Horizontal");
				v = CrossPlatformInput.CrossPlatformInputManager.GetAxis("Vertical");
				// Any manual axis input drops the chase target, so the player's own input
				// overrides click-to-move.
				if(h != 0 || v != 0)
				{
					SetTarget(null);
				}
			}

			if(target != null)
			{
				int dest = 1;
				if(Time.time > sectime + 0.5f) 
				{
					sectime = Time.time;			
					if((transform.position - target.position).magnitude < closeMeters)
					{
						if( (transform.position - target.position).magnitude > secmag - closeMeters )
						{
							dest = 0;			
						}
					}							
					secmag = (transform.position - target.position).magnitude;	
				}
				
				if(dest == 1)
				{
					if((target.position - targetPos).magnitude > targetChangeTolerance)
					{
						targetPos = target.position;
						agent.SetDestination(targetPos);
						// The agent sits on a child object and is snapped back to the character's
						// position so its path starts from where the character is.
						agent.transform.position = transform.position;
					}
				}
				
				if(dest == 1)
				{
					character.Move(agent.desiredVelocity, false, false, targetPos);
				}
				else
				{
					// On arrival the agent's destination is set to the current spot so it stops
					// steering, then StopMove clears target.
					targetPos = transform.position;
					agent.SetDestination(targetPos);
					agent.transform.position = transform.position;
					StopMove();
				}
			}
			else
			{
				bool crouch = false;
				if(gameObject.tag == "Player")
				{
					cam = pv.GameCamera.transform;

					// The press is latched until character.Move consumes it, so a press seen in
					// any frame is not lost.
					if(!jump)
						jump = Input.GetButtonDown("Jump");
					
					bool lockCrouch = false;
					if(animator != null)
					{
						lockCrouch = animator.GetBool("LockCrouch");
						crouch = animator.GetBool("Crouch");
					}
					// Without LockCrouch, the C key overrides the animator's Crouch value.
					if(!lockCrouch)
						crouch = Input.GetKey(KeyCode.C);

					if(cam != null)
					{
						camForward = Vector3.Scale(cam.forward, new Vector3(1, 0, 1)).normalized;
						move = v*camForward + h*cam.right;
					}
					else
					{
						move = v * Vector3.forward + h*Vector3.right;
					}
						
	
					// Diagonal input such as h = 1 and v = 1 gives a length of about 1.41, which
					// is cut to 1 so diagonals are not faster.
					if (move.magnitude > 1f) move.Normalize();
	
					bool walk = Input.GetKey(KeyCode.LeftShift);
					// With walkByDefault false, holding LeftShift halves the move and releasing it
					// gives full speed; with it true, the roles swap.
					float walkMultiplier = (walkByDefault ? walk ? 1f : 0.5f : walk ? 0.5f : 1f);
					move *= walkMultiplier;
	
					// The look point lies 100 units ahead along the camera's forward, or along the
					// character's own forward when there is no camera or camera-looking is off.
					lookPos = (lookInCameraDirection && cam != null)? transform.position + cam.forward * 100f : transform.position + transform.forward * 100f;
	
					character.Move(move, crouch, jump, lookPos);
					jump = false;
				}
				else if(SM_States[0].a_int[0] == 1 && path != null)
				{
					if(temptarget == null)
					{
						temptarget = new GameObject("temptarget"); 
						temptarget.transform.parent = path.transform;
					}
					// Each time there is no target, the next path element becomes the target,
					// advancing and wrapping, so three elements are visited 0, 1, 2, 0. The
					// following frames chase it until the arrival test clears target.
					temptarget.transform.position = path.GetPathElementPos(pathElement);
					SetTarget(temptarget.transform);
					if(pathElement < path.pathelements.Count -1)
					{
						pathElement++;
					}
					else
					{
						pathElement = 0;
					}
				}
				else
				{
					if(animator != null)
					{
						crouch = animator.GetBool("Crouch");
					}
					// A standing character with no target and no path still calls Move each frame,
					// keeping the animator's crouch and facing forward.
					character.Move(Vector3.zero, crouch, false, transform.position + transform.forward * 100f);
				}
			}
			
		}
		else if(character2d != null)
		{	
			float h = 0;
			float v = 0;

			if(gameObject.tag == "Player")
			{
				h = CrossPlatformInput.CrossPlatformInputManager.GetAxis("Horizontal");
				v = CrossPlatformInput.CrossPlatformInputManager.GetAxis("Vertical");
				if(h != 0 || v != 0)
				{
					SetTarget(null);
				}
			}
		}
		else if(target != null)
		{
			// Same arrival test as above for objects with only a NavMeshAgent. Here the agent
			// moves the object itself, so only the destination is updated.
			int dest = 1;
			if(Time.time > sectime + 0.5f) 
			{
				sectime = Time.time;			
				if((transform.position - target.position).magnitude < closeMeters)
				{
					if( (transform.position - target.position).magnitude > secmag - closeMeters )
					{
						dest = 0;			
					}
				}							
				secmag = (transform.position - target.position).magnitude;	
			}
			
			if(dest == 1)
			{
				if((target.position - targetPos).magnitude > targetChangeTolerance)
				{
					targetPos = target.position;
					agent.SetDestination(targetPos);
					agent.transform.position = transform.position;
				}
			}
			
			if(dest == 0)
			{
				secmag = 0;
				target = null;
			}
		}
		else if(SM_States[0].a_int[0] == 1 && path != null)
		{
			// One shared helper object under the path is reused as the moving target for every
			// path element.
			if(temptarget == null)
			{
				temptarget = new GameObject("temptarget"); 
				temptarget.transform.parent = path.transform;
			}
			temptarget.transform.position = path.GetPathElementPos(pathElement);
			SetTarget(temptarget.transform);
			
			if(pathElement < path.pathelements.Count -1)
			{
				pathElement++;
			}
			else
			{
				pathElement = 0;
			}
		}
	}
	/// <summary>
	/// Writes the numeric state directly; Update treats 1 as path following.
	/// </summary>
	public void SetState(int s)
	{
		SM_States[0].a_int[0] = s;
	}
	public void SetState(string s)
	{
		s = s.ToLower();
		SM_States[0].s_value = s;
		// The name is lowercased and stored even when it matches no case; unknown names leave the
		// numeric state unchanged.
		switch(s)
		{
		case "idle":
			SM_States[0].a_int[0] = 0;
		break;
		case "on path":
			SM_States[0].a_int[0] = 1;
		break;
		case "attack":
			SM_States[0].a_int[0] = 2;
		break;
		}
	}
	
	/// <summary>
	/// Every entry with a matching varname is updated, and each fires "OnState" plus s with s in
	/// its original case.
	/// </summary>
	public void SetStateMachine(string varname, string s)
	{
		for(int i = 0; i < SM_States.Count; i++)
		{
			if(SM_States[i].varname == varname)
			{
				SM_States[i].s_value = s;
				CallEvent("OnState" + s, "");
			}
		}
	}
	/// <summary>
	/// Returns the first match, or an empty string when no entry has that varname.
	/// </summary>
	public string GetStateMachine(string varname)
	{
		for(int i = 0; i < SM_States.Count; i++)
		{
			if(SM_States[i].varname == varname)
			{
				return SM_States[i].s_value;
			}
		}
		return "";
	}
	public void SetTarget(Transform target)
	{
		this.target = target;
	}
	
	public void LookAt(WelnerixEvent kto)
	{
		if(kto)
		{
			this.gameObject.transform.LookAt(kto.transform.position);
		}
	}
	
	public Vector3 LookAtTarget()
	{
		WelnerixEvent target_object = null;
		Vector3 ret = Vector3.zero;
		// The three settings are checked in order and each later one overwrites ret, so the front
		// position wins over the screen centre, which wins over the clicked object. With none set,
		// the result is Vector3.zero.
		if(setting_TargetByClick)
		{
			for(int i = 0; i < InternalValues.Count; i++)
			{
				if(InternalValues[i].varname == "LastClickedObject")
				{
					target_object = InternalValues[i].o_value;
					break;
				}
			}
			
			if(target_object)
			{
				// The aim point is raised to 70% of the collider height, so a capsule 2 high gives
				// 1.4 above the object's position; 1.3 is used when there is neither collider.
				float z = 1.3f;
			    if (target_object.gameObject.GetComponent<CapsuleCollider>() != null)
				{
			      z = target_object.gameObject.GetComponent<CapsuleCollider>().height * 0.7f;
				}
			    else if (target_object.gameObject.GetComponent<BoxCollider>() != null)
				{
			      z = target_object.gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.7f;
				}
			
				ret = target_object.gameObject.transform.position + new Vector3(0,z,0);
			}
		}
		if(setting_TargetInTheMiddleOfTheScreen)
		{
			int x = Screen.width / 2;
			int y = Screen.height / 2;
			Ray ray = pv.GameCamera.ScreenPointToRay(new Vector3(x, y));
			// Without a hit within 100 units, the point 100 units along the centre ray is used.
			ret = ray.GetPoint(100);
			
			RaycastHit hit;
			if(Physics.Raycast(ray, out hit, 100))
			{
				ret = hit.point;
			}
		}
		if(setting_TargetAtTheFront)
		{
			ret = this.transform.position + transform.forward * 5;
		}
		
		return ret;
	}
	
	
	
	/// <summary>
	/// Stores one transform together with a saved position and rotation, taken when a ragdoll ends.
	/// Only telem[0] uses ragElementsP, slots 0 to 2, to hold head, hips and toe-midpoint
	/// positions.
	/// </summary>
	public class melements
	{
	  public Transform t;
	  public Vector3 p;
	  public Quaternion qr;
	  public Vector3[] ragElementsP = new Vector3[5];
	  
	  public melements(Transform vt)
	  {
	    t = vt;
	  }
	}
	
	/// <summary>
	/// Time the ragdoll ended; the blend back to animation runs for 0.5 s from here.
	/// </summary>
	float endtr = -100;
	List<melements> telem = new List<melements>();
	/// <summary>
	/// Seconds AnalysisRagdoll_C waits after the ragdoll ends before resetting StandUp.
	/// </summary>
	float timeStandUp = 3;
	
	
	
	public void SetRagdoll(bool value)
	{
		if(value)
		{
			// Ragdoll mode is entered only from the animated state (0), which turns off the
			// animator, agent and root colliders.
			if(ragdolltype == 0)
			{
				if( animator != null)
				    animator.enabled = false;
			    ragdolltype = 1;
				EnableAgent(false);
			}
		}
		else
		{
			// Leaving is accepted only from state 1. The pose is captured in the same call as the
			// animator is re-enabled, so it is still the ragdoll pose.
			if(ragdolltype == 1)
			{
				EnableAgent(true);
				ragdolltype = 2;
				endtr = Time.time;
				foreach(var element in telem)
				{
					element.qr = element.t.rotation;
					element.p = element.t.position;
				}
				if( animator != null)
				{
					telem[0].ragElementsP[0] = animator.GetBoneTransform (HumanBodyBones.Head).position;
					telem[0].ragElementsP[1] = animator.GetBoneTransform (HumanBodyBones.Hips).position;
					telem[0].ragElementsP[2] = (animator.GetBoneTransform (HumanBodyBones.RightToes).position + animator.GetBoneTransform (HumanBodyBones.LeftToes).position) / 2;
					// The StandUp value is chosen from whether the hips' forward axis points
					// upward (1) or not (2).
					if(animator.GetBoneTransform (HumanBodyBones.Hips).forward.y > 0)
					{
						animator.SetInteger("StandUp", 1);
					}
					else
					{
						animator.SetInteger("StandUp", 2);					
					}
						
				}
	
			}
		}
	}
	
	/// <summary>
	/// Turns the agent, animator and root box, capsule and sphere colliders on or off together.
	/// </summary>
	public void EnableAgent(bool v)
	{
		if(v)
		{
			if(agent) agent.enabled = true;
			if(GetComponent<Animator>()) GetComponent<Animator>().enabled = true;
			if(GetComponent<CapsuleCollider>()) GetComponent<CapsuleCollider>().enabled = true;
			if(GetComponent<BoxCollider>()) GetComponent<BoxCollider>().enabled = true;
			if(GetComponent<SphereCollider>()) GetComponent<SphereCollider>().enabled = true;
			
		}
		else
		{
			if(agent) agent.enabled = false;
			if(GetComponent<Animator>()) GetComponent<Animator>().enabled = false;
			if(GetComponent<CapsuleCollider>()) GetComponent<CapsuleCollider>().enabled = false;
			if(GetComponent<BoxCollider>()) GetComponent<BoxCollider>().enabled = false;
			if(GetComponent<SphereCollider>()) GetComponent<SphereCollider>().enabled = false;
		}
	}
	private void RagdollStart()
	{
		// Needs a root capsule collider and no root rigidbody; RagdollLateUpdate checks the same
		// pair, so it only runs when telem was filled here.
		if(GetComponent<Rigidbody>() != null) return;
		if(GetComponent<CapsuleCollider>() == null) return;
		EnableAgent(true);
		Transform[] trans = GetComponentsInChildren<Transform>();
		
		foreach(var element in trans)
		{
			telem.Add(new melements(element.transform));
		}
		
		ragdolltype = 0;
	}
	 private void LateUpdate()
	{
		UpdateEquioment(); 
		RagdollLateUpdate();
		// While this object is in the clicked list, the object menu image is pinned to its screen
		// position and closed once a click is flagged.
		if(pv.Clicked.Contains(this.gameObject))
		{
			Vector3 pos = pv.GameCamera.WorldToScreenPoint(transform.position);
			if(pv.MenuForObject != null)
				if(pv.MenuForObject.GetComponent<UnityEngine.UI.Image>() != null)
				{
					pv.MenuForObject.GetComponent<UnityEngine.UI.Image>().transform.position = pos;
					if(pv.wasclick) pv.OffMenuForObject();
				}
		}
		if(TextObject != null)
		{
			Vector3 point = pv.GameCamera.WorldToScreenPoint(transform.position);
			BoxCollider2D box = GetComponent<BoxCollider2D>();
			float ysize = 0;
			if(box != null)
			{
				// Half the collider's screen-space height is added, so the text appears above the
				// object rather than at its centre.
				Vector3 point1 = pv.GameCamera.WorldToScreenPoint(transform.position + box.bounds.size) - point;
				ysize = point1.y/2;
			}
			point.y += ysize;
			TextObject.transform.position = point;
		}
	}
	
	private void RagdollLateUpdate()
	{
		if(GetComponent<Rigidbody>() != null) return;
		if(GetComponent<CapsuleCollider>() == null) return;
		if(ragdolltype == 2)
		{
			// blendOut falls from 1 to 0 over 0.5 s; 0.25 s after endtr it is 0.5. Applied after
			// the animator has written its pose, it starts at the stored ragdoll pose and fades
			// into the animation.
			float blendOut = Mathf.Clamp01(1f - (Time.time - endtr)/0.5f);
			foreach(var element in telem)
			{
				if(element.t != transform)
				{
					if(element.t == animator.GetBoneTransform (HumanBodyBones.Hips))
					{ 
						element.t.position = Vector3.Lerp(element.t.position, element.p, blendOut);
					}
					element.t.rotation = Quaternion.Slerp(element.t.rotation, element.qr, blendOut);
				}	
				
			}
			// Shifts the root horizontally so the animated hips land where the ragdoll hips ended.
			Vector3 p1 = transform.position + telem[0].ragElementsP[1] - animator.GetBoneTransform (HumanBodyBones.Hips).position;
			// Takes the highest hit below the hips, where the ragdoll ended, that is not part of this
			// character as the ground height. With no ground found, the root keeps its own height.
			RaycastHit[] rcast = Physics.RaycastAll(new Ray(telem[0].ragElementsP[1], Vector3.down));
			p1.y = float.MinValue;
			foreach(RaycastHit hit in rcast)
			{
				if(!hit.transform.IsChildOf (transform))
				{
					p1.y = Mathf.Max(p1.y, hit.point.y);
				}
			}
			if(p1.y == float.MinValue) p1.y = transform.position.y;
			transform.position = p1;
			// Turns the root about the vertical so the animated feet-to-head direction matches the
			// stored toes-to-head direction, both flattened onto the ground plane.
			Vector3 vc1 = animator.GetBoneTransform (HumanBodyBones.Head).position - 0.5f * (animator.GetBoneTransform (HumanBodyBones.LeftFoot).position + animator.GetBoneTransform (HumanBodyBones.RightFoot).position);
			vc1.y = 0;
			Vector3 vc2 = telem[0].ragElementsP[0] - telem[0].ragElementsP[2];
			vc2.y = 0;
			transform.rotation *= Quaternion.FromToRotation(vc1.normalized, vc2.normalized);
			// Once the blend has fully reached the animation, the state returns to 0 (animated).
			if(blendOut == 0)
			{
			ragdolltype = 0;			
			}
		}
	}
	
	/// <summary>
	/// Only ends a ragdoll after a delay; entering one is left to SetRagdoll(true).
	/// </summary>
	public void AnalysisRagdoll(float timeRagdooll)
	{
		StartCoroutine(AnalysisRagdoll_C(timeRagdooll));
	}
	
	public IEnumerator AnalysisRagdoll_C(float timeRagdooll)
	{	
	    yield return new WaitForSeconds(timeRagdooll);
	    SetRagdoll(false);
	    yield return new WaitForSeconds(timeStandUp);
		if( animator != null)
		{
			animator.SetInteger ("StandUp", 0);
		}
	    // Resets StandUp timeStandUp seconds after the ragdoll ends, then makes sure the agent is
	    // on.
	    if(agent != null) agent.enabled = true;
	}
	
	private void UpdateTemplates(Welnerix.WelnerixCTemplate uCTempl)
	{
		foreach(WelnerixCTemplate templ in pv.welnerixDB.ctemplate)
		{
			// Templates are matched by template_symbol and classes by class_symbol; each matching
			// local class takes the database class_name.
			if(uCTempl.template_symbol == templ.template_symbol)
			{
				foreach(Welnerix.WelnerixClasses ogc in uCTempl.values)
				{
					foreach(Welnerix.WelnerixClasses pogc in templ.values)
					{
						if(ogc.class_symbol == pogc.class_symbol)
						{
							ogc.class_name = pogc.class_name;
							
							for(int i = 0; i < pogc.LocalValues.Count; i++)
							{
								bool fnd = false;
								for(int j = 0; j < ogc.LocalValues.Count; j++)
								{
									if(pogc.LocalValues[i].varname == ogc.LocalValues[j].varname)
									{
										ogc.LocalValues[j].type = pogc.LocalValues[i].type;
										// Existing values always take the database type. Only
										// those flagged updateParent are replaced by a fresh
										// clone, and the flag is set again because the clone
										// replaces the local entry.
										if(ogc.LocalValues[j].updateParent)
										{
											ogc.LocalValues[j] = pogc.LocalValues[i].Clone();
											ogc.LocalValues[j].updateParent = true;
										}
										fnd = true;
									}
								}
								if(!fnd)
								{
									ogc.LocalValues.Add(pogc.LocalValues[i].Clone());							
								}
							}
							// Removes local values whose varname no longer exists in the database
							// class; j-- keeps the next element from being skipped after RemoveAt.
							for(int j = 0; j < ogc.LocalValues.Count; j++)
							{
								bool fnd2 = false;
								for(int i = 0; i < pogc.LocalValues.Count; i++)
								{
									if(pogc.LocalValues[i].varname == ogc.LocalValues[j].varname)
									{
										fnd2 = true;
									}
								}
								if(!fnd2)
								{
									ogc.LocalValues.RemoveAt(j);	
									j--;
								}
							}
							// Events are not merged: the local list is replaced by clones of the
							// database class's events.
							ogc.Events.Clear();
							for(int i = 0; i < pogc.Events.Count; i++)
							{
								ogc.Events.Add(pogc.Events[i].Clone());							
							}
						}
					}
				}
			}
		}
	}
	
}
}
