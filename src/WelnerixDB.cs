/*
 * Holds the game's data records and the trigger logic that turns physics contacts into scripted
 * events. WelnerixDB is a ScriptableObject asset that keeps one list per record kind, plus helpers
 * that map Attitude flag values to names. Most record classes copy themselves with
 * MemberwiseClone, rebuild some of their lists with cloned elements, and take a fresh GUID id.
 * WelnerixDetect sits on a trigger collider and forwards contacts to its WelnerixEvent ae. It
 * keeps the objects inside the trigger in lists, raises events named after its detector string,
 * and places the action and fight menus shared on WelnerixCommon.Instance over the nearest
 * suitable target.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Welnerix
{
	/// <summary>
	/// Asset that stores every record list; the element classes are declared below in this file.
	/// </summary>
	[System.Serializable]
    public class WelnerixDB : ScriptableObject
    {

			/// <summary>
			/// Each list is created empty, so code that reads the asset can loop over any of them
			/// without a null check, even before any entries exist.
			/// </summary>
			public List<WelnerixSupply>   supply  = new List<WelnerixSupply>();
			public List<WelnerixClasses>   classes  = new List<WelnerixClasses>();
			public List<WelnerixCTemplate>   ctemplate  = new List<WelnerixCTemplate>();
			public List<WelnerixSkill>   skills  = new List<WelnerixSkill>();
			public List<WelnerixInput>   inputs  = new List<WelnerixInput>();
			public List<WelnerixDialog>   dialogs  = new List<WelnerixDialog>();

			public List<WelnerixCraftingType>	crafting_types  = new List<WelnerixCraftingType>();
			public List<WelnerixCraftingItem>	crafting_items  = new List<WelnerixCraftingItem>();

			public List<WelnerixJournalType>	jurnal_types  = new List<WelnerixJournalType>();


		/// <summary>
		/// Each value below All is a separate bit, so values can be combined with OR; All (0xFFF)
		/// sets the low twelve bits and so covers every named flag.
		/// </summary>
		public enum Attitude {
			Neutral = 0x01,
			Friend = 0x02,
			Enemy = 0x04,
			Objects = 0x08,
			Unknow = 0x10,
			Item = 0x20,
			All = 0xFFF
		};
		/// <summary>
		/// Matches only single exact values: a combined mask such as Friend|Enemy (0x06) matches no
		/// branch and returns string.Empty, and so does 0 or any unknown value.
		/// </summary>
		public string AttitudeToName(int i) {
			if ((i == (int)Attitude.Neutral)) {
				return "Neutral";
			}
			if ((i == (int)Attitude.Friend)) {
				return "Friend";
			}
			if ((i == (int)Attitude.Enemy)) {
				return "Enemy";
			}
			if ((i == (int)Attitude.Objects)) {
				return "Objects";
			}
			if ((i == (int)Attitude.Unknow)) {
				return "Unknow";
			}
			if ((i == (int)Attitude.Item)) {
				return "Item";
			}
			if ((i == (int)Attitude.All)) {
				return "All";
			}
			return string.Empty;
		}

		/// <summary>
		/// Parallel to AttitudeToInt: index i here names the value at index i there, so both must
		/// change together. All is left out of both, giving six entries.
		/// </summary>
		public string[] AttitudeToNames() {
			string[] s = new string[6];
			int i = 0;
			s[(i++)] = "Neutral";
			s[(i++)] = "Friend";
			s[(i++)] = "Enemy";
			s[(i++)] = "Objects";
			s[(i++)] = "Unknow";
			s[(i++)] = "Item";
			return s;
		}

		/// <summary>
		/// Same order and count as AttitudeToNames; e.g. index 2 is Enemy (4) in this array and
		/// "Enemy" in that one.
		/// </summary>
		public int[] AttitudeToInt() {
			int[] a = new int[6];
			int i = 0;
			a[(i++)] = (int)Attitude.Neutral;
			a[(i++)] = (int)Attitude.Friend;
			a[(i++)] = (int)Attitude.Enemy;
			a[(i++)] = (int)Attitude.Objects;
			a[(i++)] = (int)Attitude.Unknow;
			a[(i++)] = (int)Attitude.Item;
			return a;
		}

    }

	
	[System.Serializable]
	public class WelnerixSupply
	{
		public string symbol;
		public string name;
		public bool inpacks;
		public Sprite picture;

	}
	/// <summary>
	/// One ingredient line of a crafting recipe; symbol links to a supply by its symbol.
	/// </summary>
	[System.Serializable]
	public class WelnerixIngredient : System.ICloneable
	{
		public string symbol;
		public float quantity;
		public float quantityinpacks;
	
		/// <summary>
		/// The explicit ICloneable member returns the typed Clone, so both ways of calling give the
		/// same copy.
		/// </summary>
		object System.ICloneable.Clone() {
			return (Clone());
		}
		/// <summary>
		/// Every field is a float or a string, so the memberwise copy already stands alone and
		/// nothing needs rebuilding.
		/// </summary>
		public WelnerixIngredient Clone() {
			WelnerixIngredient slot = (WelnerixIngredient) this.MemberwiseClone();
		return (slot);
		}
	}
	[System.Serializable]
	public class WelnerixInput
	{
		public string id;
		public string input_symbol;
		public KeyCode Button1;
		public KeyCode Button2;
		public int val;

	}
	[System.Serializable]
	public class WelnerixClasses : System.ICloneable
	{
		public string id;
		public string class_symbol;
		public string class_name;
		public List<EvNode>   LocalValues  = new List<EvNode>();
		public List<UINode>   Events  = new List<UINode>();
		public int version = 1;
		
		object System.ICloneable.Clone() {
			return (Clone());
		}
		/// <summary>
		/// LocalValues gets a new list with each node cloned, but Events is not rebuilt, so the
		/// clone and the original share one Events list. The new GUID keeps the copy from matching
		/// the original by id.
		/// </summary>
		public WelnerixClasses Clone() {
			WelnerixClasses slot = (WelnerixClasses) this.MemberwiseClone();
			slot.LocalValues = new List<EvNode>();
			for (int i = 0; i < LocalValues.Count; i++)
			{
				slot.LocalValues.Add(LocalValues[i].Clone());
			}
		slot.id = System.Guid.NewGuid().ToString(); //random id
		return (slot);
		}
	}

	/// <summary>
	/// Template that bundles a set of class records under one symbol and name.
	/// </summary>
	[System.Serializable]
	public class WelnerixCTemplate : System.ICloneable //клас темплейт - шаблон
	{
		public string id;
		public string template_symbol;
		public string template_name;
		public WelnerixEvent template_ae;
		public List<WelnerixClasses>   values  = new List<WelnerixClasses>();//значения класст
		public int version = 1;
		
		object System.ICloneable.Clone() {
			return (Clone());
		}
		/// <summary>
		/// Each entry in values is copied with WelnerixClasses.Clone, so every nested class also
		/// gets a new GUID. template_ae stays a shared reference to the same component.
		/// </summary>
		public WelnerixCTemplate Clone() {
			WelnerixCTemplate slot = (WelnerixCTemplate) this.MemberwiseClone();
			slot.values = new List<WelnerixClasses>();
			for (int i = 0; i < values.Count; i++)
			{
				slot.values.Add(values[i].Clone());
			}
		slot.id = System.Guid.NewGuid().ToString(); //random id
		return (slot);
		}
	}

	/// <summary>
	/// Category for crafting items; WelnerixCraftingItem.type_symbol refers to one of these by its
	/// type_symbol.
	/// </summary>
	[System.Serializable]
	public class WelnerixCraftingType : System.ICloneable
	{
		public string id;
		public string type_symbol;
		public string type_name;
		public Sprite picture;
		
		object System.ICloneable.Clone() {
			return (Clone());
		}
		/// <summary>
		/// All fields are strings or a Sprite reference, so only the id has to change to make the
		/// copy distinct.
		/// </summary>
		public WelnerixCraftingType Clone() {
			WelnerixCraftingType slot = (WelnerixCraftingType) this.MemberwiseClone();
		slot.id = System.Guid.NewGuid().ToString(); //random id
		return (slot);
		}
	}
	/// <summary>
	/// Same layout and cloning rules as WelnerixCraftingType, used for journal entries.
	/// </summary>
	[System.Serializable]
	public class WelnerixJournalType : System.ICloneable
	{
		public string id;
		public string type_symbol;
		public string type_name;
		public Sprite picture;
		
		object System.ICloneable.Clone() {
			return (Clone());
		}
		public WelnerixJournalType Clone() {
			WelnerixJournalType slot = (WelnerixJournalType) this.MemberwiseClone();
		slot.id = System.Guid.NewGuid().ToString(); //random id
		return (slot);
		}
	}
	[System.Serializable]
	public class WelnerixCraftingItem : System.ICloneable
	{
		public string id;
		public string item_symbol;
		public string item_name;
		public string item_description;
		public string type_symbol;
		public List<EvNode>   ItemComponents = new List<EvNode>();
		public WelnerixEvent item;
		public List<WelnerixIngredient>   Supplies  = new List<WelnerixIngredient>();

		object System.ICloneable.Clone() {
			return (Clone());
		}
		/// <summary>
		/// ItemComponents is rebuilt with cloned nodes. Supplies is not rebuilt, so the copy shares
		/// its ingredient list with the original, and item still points at the same component.
		/// </summary>
		public WelnerixCraftingItem Clone() {
			WelnerixCraftingItem slot = (WelnerixCraftingItem) this.MemberwiseClone();
			slot.ItemComponents = new List<EvNode>();
			for (int i = 0; i < ItemComponents.Count; i++)
			{
				slot.ItemComponents.Add(ItemComponents[i].Clone());
			}
		slot.id = System.Guid.NewGuid().ToString(); //random id
		return (slot);
		}
	}

	[System.Serializable]
	public class WelnerixSkill : System.ICloneable
	{
		public string id;
		public string skill_symbol;
		public string skill_name;
		public string skill_desc;
		public Sprite picture;

		public int skill_type;

		/// <summary>
		/// Defaults for a new skill: it targets Enemy (flag 4), reaches 1.5 units, and uses a 2
		/// second uptime and a launch speed of 200.
		/// </summary>
		public int skill_attitude    =    (int)WelnerixDB.Attitude.Enemy;
		public float max_distance    =    1.5f;

		public float time_delay;
		public float time_uptime     =    2f;
		public float launch_speed    =    200;

		public int crosshair;
		public int autofire;
		public int autotarget;
		public bool skill_active;
		public float time_nextcountdown;
		public List<EvNode>   LocalValues  = new List<EvNode>();
		public List<string>   classTemplates  = new List<string>();
		public bool skill_enable    =    true;
		public List<UINode> Events  = new List<UINode>();
		
		public List<WelnerixDataNode>   Skills  = new List<WelnerixDataNode>();//дополнительные навыки



		object System.ICloneable.Clone() {
			return (Clone());
		}
		/// <summary>
		/// Unlike the other records, all four lists are rebuilt, so editing the copy's lists leaves
		/// the original untouched. classTemplates holds strings, which are added as they are; the
		/// node lists are cloned element by element.
		/// </summary>
		public WelnerixSkill Clone() {
			WelnerixSkill slot = (WelnerixSkill) this.MemberwiseClone();
			slot.LocalValues = new List<EvNode>();
			for (int i = 0; i < LocalValues.Count; i++)
			{
				slot.LocalValues.Add(LocalValues[i].Clone());
			}
			slot.classTemplates = new List<string>();
			for (int i = 0; i < classTemplates.Count; i++)
			{
				slot.classTemplates.Add(classTemplates[i]);
			}
			slot.Events = new List<UINode>();
			for (int i = 0; i < Events.Count; i++)
			{
				slot.Events.Add(Events[i].Clone());
			}
			slot.Skills = new List<WelnerixDataNode>();
			for (int i = 0; i < Skills.Count; i++)
			{
				slot.Skills.Add(Skills[i].Clone());
			}
		slot.id = System.Guid.NewGuid().ToString(); //random id
		return (slot);
		}
	}


	/// <summary>
	/// Needs ae to be assigned: the 3D handlers do nothing without it, and the 2D handlers call it
	/// with no check.
	/// </summary>
	public class WelnerixDetect : MonoBehaviour
	{
		public WelnerixEvent ae;
		/// <summary>
		/// Selects the behaviour ("Enemy", "Interact" and "HitObject" are tested below) and builds
		/// event and variable names; with the default "Eyes", the events are OnDetectEyesEnter and
		/// OnDetectEyesExit and the variable is LastDetectEyes.
		/// </summary>
		public string detector = "Eyes";
		/// <summary>
		/// Objects currently inside the trigger; OnTriggerEnter checks it so the same object is not
		/// handled twice.
		/// </summary>
		public List<GameObject>   TriggerObjects  = new List<GameObject>();
		/// <summary>
		/// Candidates that OnTriggerStay compares by distance to choose the object a menu is placed
		/// over.
		/// </summary>
		public List<WelnerixEvent>   InteractObjects  = new List<WelnerixEvent>();
		public WelnerixSkill skill;
		
		/// <summary>
		/// World point of the chosen target, turned into a screen point to position a menu.
		/// </summary>
		private Vector3 PointToPosition;
		
		/// <summary>
		/// Ignores this detector's own object and any pair linked by an "Owner" variable in either
		/// direction, so a thing and what it owns never detect each other. The check applies only
		/// when o_value is set.
		/// </summary>
		public void OnTriggerEnter(Collider other) {
			if (ae) {
				if ((ae.gameObject == other.gameObject)) {
					return;
				}
				for (int ie = 0; ie < ae.InternalValues.Count; ie++) {
					if ((ae.InternalValues[ie].varname == "Owner")) {
						if ((ae.InternalValues[ie].o_value != null)) {
							if ((ae.InternalValues[ie].o_value.gameObject == other.gameObject)) {
								return;
							}
						}
					}
				}
				if ((other.gameObject.GetComponent<WelnerixEvent>() != null)) {
					WelnerixEvent other_ae = other.gameObject.GetComponent<WelnerixEvent>();
					for (int ie = 0; ie < other_ae.InternalValues.Count; ie++) {
						if ((other_ae.InternalValues[ie].varname == "Owner")) {
							if ((other_ae.InternalValues[ie].o_value != null)) {
								if ((other_ae.InternalValues[ie].o_value.gameObject == ae.gameObject)) {
									return;
								}
							}
						}
					}
				}
				// Forwarded before the duplicate check below, so ae sees every enter, repeats
				// included.
				ae.OnTriggerEnter(other);
			}
			else {
				return;
			}
			for (int i = 0; i < TriggerObjects.Count; i++) {
				if ((TriggerObjects[i] == other.gameObject)) {
					return;
				}
			}
			// LastDetectTrigger is set before OnDetectTriggerEnter fires so the event's handlers
			// can read it.
			TriggerObjects.Add(other.gameObject);
			ae.SetGOInternalValues("LastDetectTrigger", other.gameObject, WelnerixCommon.VariableOptions.None);
			ae.CallEvent("OnDetectTriggerEnter", string.Empty);
			if ((other.gameObject.GetComponent<WelnerixEvent>() != null)) {
				if ((other.gameObject.GetComponent<WelnerixEvent>() != ae)) {
					WelnerixEvent CurrentObject = other.gameObject.GetComponent<WelnerixEvent>();
					// NeedObject = 1 marks an object to skip: any object that carries an "Owner"
					// variable, even one left null, and for an "Enemy" detector any object whose
					// attitude from GetAttitudeToObject is 0 or more, so only negative attitudes
					// pass.
					int NeedObject = 0;
					for (int i = 0; i < CurrentObject.InternalValues.Count; i++) {
						if ((CurrentObject.InternalValues[i].varname == "Owner")) {
							NeedObject = 1;
						}
					}
					if (((detector == "Enemy") 
								&& (ae.GetAttitudeToObject(CurrentObject) >= 0))) {
						NeedObject = 1;
					}
					if ((NeedObject == 0)) {
						// The tag only chooses which extra variable is set; objects with other
						// tags are still added to InteractObjects below.
						if ((CurrentObject.gameObject.tag == "PersonWelnerix")) {
							ae.SetWelnerixInternalValues("LastDetectPerson", CurrentObject, WelnerixCommon.VariableOptions.None);
						}
						if ((CurrentObject.gameObject.tag == "Player")) {
							ae.SetWelnerixInternalValues("LastDetectPerson", CurrentObject, WelnerixCommon.VariableOptions.None);
						}
						if ((CurrentObject.gameObject.tag == "ItemWelnerix")) {
							ae.SetWelnerixInternalValues("LastDetectItem", CurrentObject, WelnerixCommon.VariableOptions.None);
						}
						InteractObjects.Add(other.gameObject.GetComponent<WelnerixEvent>());
						ae.SetWelnerixInternalValues(("LastDetect" + detector), other.gameObject.GetComponent<WelnerixEvent>(), WelnerixCommon.VariableOptions.None);
						ae.CallEvent(("OnDetect" + (detector
										+ "Enter")), string.Empty);
						// The target gets the detector's event as LastDetectHitObject, then OnHit
						// receives the instructions of the skill's first event named
						// OnSkillHitObject, or an empty string if it has none.
						if (((detector == "HitObject") 
									&& (skill != null))) {
							bool bfind = false;
							CurrentObject.SetWelnerixInternalValues("LastDetectHitObject", ae, WelnerixCommon.VariableOptions.None);
							for (int i = 0; i < skill.Events.Count; i++) {
								if ((skill.Events[i].Name == "OnSkillHitObject")) {
									bfind = true;
									CurrentObject.OnHit(skill.Events[i].Instructions);
									break;
								}
							}
							if ((bfind == false)) {
								CurrentObject.OnHit(string.Empty);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Runs only for "Interact" and "Enemy". Objects 1000 units or more away can never be
		/// picked.
		/// </summary>
		public void OnTriggerStay(Collider other) {
			if (( (detector == "Interact") 
						|| (detector == "Enemy"))) {
				float LastDist = 1000;
				WelnerixEvent CloseObject = null;
				for (int i = 0; i < InteractObjects.Count; i++) {
					// A destroyed entry fails both this test and the null test below, so it stays
					// in the list but is skipped.
					if ((InteractObjects[i] 
								&& !InteractObjects[i].gameObject.activeSelf)) {
						TriggerObjects.Remove(InteractObjects[i].gameObject);
						ae.CallEvent("OnDetectTriggerExit", string.Empty);
						InteractObjects.Remove(InteractObjects[i]);
						ae.CallEvent(("OnDetect" + (detector + "Exit")), string.Empty);
						// The removal shifts the next item into slot i; stepping i back keeps that
						// item from being skipped.
						i = (i - 1);
					}
					else {
						if ((InteractObjects[i] != null)) {
							if (((InteractObjects[i].gameObject.tag == "PersonWelnerix") 
										|| (InteractObjects[i].gameObject.tag == "ItemWelnerix"))) {
								// For "Interact", only objects with an OnClick event count; for
								// "Enemy", any object with at least one event counts. The break
								// stops the inner loop once an event has qualified the object.
								for (int io = 0; io < InteractObjects[i].Events.Count; io++) {
									if (((InteractObjects[i].Events[io].Name == "OnClick") 
												|| (detector == "Enemy"))) {
										Vector3 dpos = (InteractObjects[i].gameObject.transform.position - base.gameObject.transform.position);
										float dpos_mag = dpos.magnitude;
										if ((dpos_mag < LastDist)) {
											LastDist = dpos_mag;
											CloseObject = InteractObjects[i];
										}
										break;
									}
								}
							}
						}
					}
				}
				if ((CloseObject != null)) {
					WelnerixCommon.Instance.ActionForObject = CloseObject.gameObject;
					// The menus are found once, by name under /Welnerix/WelnerixGUI, and cached on
					// the shared singleton. Because the search is keyed on MenuForAction,
					// MenuForFight is only set alongside it.
					if ((WelnerixCommon.Instance.MenuForAction == null)) {
						GameObject ag = GameObject.Find("/Welnerix/WelnerixGUI");
						if (ag) {
							foreach (Transform child in ag.gameObject.transform) {
								if ((child.gameObject.name == "Canvas Object Action")) {
									GameObject child2;
									foreach (Transform grandchild in child) {
										child2 = grandchild.gameObject;
										if ((child2.name == "Pulpit")) {
											WelnerixCommon.Instance.MenuForAction = child2;
										}
									}
								}
								if ((child.gameObject.name == "Canvas Object HUD")) {
									GameObject child3;
									foreach (Transform grandchild in child) {
										child3 = grandchild.gameObject;
										if ((child3.name == "Pulpit")) {
											WelnerixCommon.Instance.MenuForFight = child3;
										}
									}
								}
							}
						}
					}
					if (((detector == "Interact") 
								&& WelnerixCommon.Instance.MenuForAction)) {
						GameObject child4;
						foreach (Transform menuChild in WelnerixCommon.Instance.MenuForAction.transform) {
							child4 = menuChild.gameObject;
							if ((child4.name == "Text")) {
								// The label falls back from FullName to ShortcutInDialogs and then
								// to the GameObject's name, taking the first that is not empty.
								string ttext = CloseObject.FullName;
								if (ttext == string.Empty && CloseObject.ShortcutInDialogs != string.Empty) {
									ttext = CloseObject.ShortcutInDialogs;
								}
								if (ttext == string.Empty) {
									ttext = CloseObject.name;
								}
								child4.GetComponent<UnityEngine.UI.Text>().text = ttext;
								if ((ttext == "player")) {
									child4.GetComponent<UnityEngine.UI.Text>().text = ttext;
								}
							}
						}
						Vector3 screenPosition = WelnerixCommon.Instance.GameCamera.WorldToViewportPoint(CloseObject.transform.position);
						Vector3 fwd = WelnerixCommon.Instance.GameCamera.transform.forward;
						fwd.y = 0;
						fwd.Normalize();
						Vector3 HeroToObject = CloseObject.transform.position - WelnerixCommon.Instance.GameCamera.transform.position;
						HeroToObject.y = 0;
						HeroToObject.Normalize();
						float direction = Vector3.Angle(fwd, HeroToObject) * Mathf.Sign(Vector3.Cross(fwd, HeroToObject).y);
						float cameraFOV = GetCameraHorizontalFOV(WelnerixCommon.Instance.GameCamera);
						float transparency = 1f - Mathf.Clamp01((Mathf.Abs(direction) - cameraFOV / 2) / (cameraFOV / 4));
						screenPosition.y = Mathf.SmoothStep(0.5f, screenPosition.y, transparency);
						// A negative viewport z means the object is behind the camera, so the
						// action menu is neither shown nor moved.
						if ((screenPosition.z >= 0)) {
							// The menu is anchored at the renderer's bounds centre, or else at
							// half the capsule height or half the box height above the pivot, or
							// at the pivot itself when there is neither.
							if ((CloseObject.gameObject.GetComponent<Renderer>() != null)) {
								PointToPosition = CloseObject.gameObject.GetComponent<Renderer>().bounds.center;
							}
							else {
								float onesize = 0f;
								if ((CloseObject.gameObject.GetComponent<CapsuleCollider>() != null)) {
									onesize = (CloseObject.gameObject.GetComponent<CapsuleCollider>().height 
												* 0.5f);
								}
								else {
									if ((CloseObject.gameObject.GetComponent<BoxCollider>() != null)) {
										onesize = (CloseObject.gameObject.GetComponent<BoxCollider>().bounds.size.y 
													* 0.5f);
									}
								}
								PointToPosition = (CloseObject.transform.position + new Vector3(0f, onesize, 0f));
							}
							// Snaps the height to the nearest tenth, e.g. 1.234 becomes 1.2, so
							// very small vertical moves do not shift the menu.
							PointToPosition.y = (Mathf.Round((PointToPosition.y * 10)) / 10.0f);
							Vector3 point2 = WelnerixCommon.Instance.GameCamera.WorldToScreenPoint(PointToPosition);
							WelnerixCommon.Instance.MenuForAction.SetActive(value: true);
							WelnerixCommon.Instance.MenuForAction.GetComponent<UnityEngine.UI.Image>().transform.position = point2;
							// ClosestInterativeObject is set only when the menu is actually
							// placed, not for a target that is behind the camera.
							ae.SetGOInternalValues("ClosestInterativeObject", CloseObject.gameObject, WelnerixCommon.VariableOptions.None);
						}
					}
					if (((detector == "Enemy") 
								&& WelnerixCommon.Instance.MenuForFight)) {
						WelnerixHud WelnerixHudScript = WelnerixCommon.Instance.MenuForFight.gameObject.GetComponent<WelnerixHud>();
						// The fight HUD appears only if the target has the class value the
						// WelnerixHud points at and that value is above 0; otherwise it is hidden.
						if ((CloseObject.ExistClassAttribute(WelnerixHudScript.class_symbol, WelnerixHudScript.class_varname) 
									&& (CloseObject.GetClassValueAsFloat(WelnerixHudScript.class_symbol, WelnerixHudScript.class_varname) > 0))) {
							WelnerixHudScript.Owner = CloseObject;
							// The HUD sits 1.3 units above the pivot unless a collider gives a
							// height: 1.1 times the capsule height, or the full box height.
							float onesize_y = 1.3f;
							if ((CloseObject.gameObject.GetComponent<CapsuleCollider>() != null)) {
								onesize_y = (CloseObject.gameObject.GetComponent<CapsuleCollider>().height 
											* 1.1f);
							}
							else {
								if ((CloseObject.gameObject.GetComponent<BoxCollider>() != null)) {
									onesize_y = (CloseObject.gameObject.GetComponent<BoxCollider>().bounds.size.y 
												* 1.0f);
								}
							}
							PointToPosition = (CloseObject.transform.position + new Vector3(0f, onesize_y, 0f));
							PointToPosition.y = (Mathf.Round((PointToPosition.y * 10)) / 10.0f);
							Vector3 point2 = WelnerixCommon.Instance.GameCamera.WorldToScreenPoint(PointToPosition);
							WelnerixCommon.Instance.MenuForFight.SetActive(value: true);
							WelnerixCommon.Instance.MenuForFight.GetComponent<UnityEngine.UI.Image>().transform.position = point2;
						}
						else {
							if (WelnerixCommon.Instance.MenuForFight.gameObject.activeSelf) {
								WelnerixCommon.Instance.MenuForFight.SetActive(value: false);
							}
						}
					}
				}
				else {
					// No candidate qualified, so this detector hides only the menu that belongs to
					// its own kind.
					if (((detector == "Interact") 
								&& WelnerixCommon.Instance.MenuForAction)) {
						WelnerixCommon.Instance.MenuForAction.SetActive(value: false);
					}
					if (((detector == "Enemy") 
								&& WelnerixCommon.Instance.MenuForFight)) {
						WelnerixCommon.Instance.MenuForFight.SetActive(value: false);
					}
				}
			}
		}
		
		/// <summary>
		/// Unlike enter, there is no Owner filter here: every exit from a collider other than this
		/// object is forwarded and raises OnDetectTriggerExit.
		/// </summary>
		public void OnTriggerExit(Collider other) {
			if (ae) {
				if ((ae.gameObject == other.gameObject)) {
					return;
				}
				ae.OnTriggerExit(other);
			}
			else {
				return;
			}
			TriggerObjects.Remove(other.gameObject);
			ae.CallEvent("OnDetectTriggerExit", string.Empty);
			// Any exiting object with a WelnerixEvent hides both menus, even if other targets
			// remain. The next OnTriggerStay shows them again for the closest one.
			if ((other.gameObject.GetComponent<WelnerixEvent>() != null)) {
				if ((other.gameObject.GetComponent<WelnerixEvent>() != ae)) {
					InteractObjects.Remove(other.gameObject.GetComponent<WelnerixEvent>());
					ae.CallEvent(("OnDetect" + (detector + "Exit")), string.Empty);
					if (WelnerixCommon.Instance.MenuForAction) {
						WelnerixCommon.Instance.MenuForAction.SetActive(value: false);
					}
					if (WelnerixCommon.Instance.MenuForFight) {
						WelnerixCommon.Instance.MenuForFight.SetActive(value: false);
					}
				}
			}
		}
		
		/// <summary>
		/// Raises only events, with no lists, filters or variables; ae must already be set.
		/// </summary>
		public void OnTriggerEnter2D(Collider2D other) {
			ae.CallEvent("OnDetectTriggerEnter", string.Empty);
			if ((other.gameObject.GetComponent<WelnerixEvent>() != null)) {
				ae.CallEvent(("OnDetect" + (detector + "Enter")), string.Empty);
			}
		}
		
		/// <summary>
		/// Within this class, InteractObjects is filled only by the 3D OnTriggerEnter. Compared
		/// with the 3D version, this one skips the tag and OnClick filter and the camera-side
		/// check, anchors at the pivot, and shows and labels both menus.
		/// </summary>
		public void OnTriggerStay2D(Collider2D other) {
			if ((detector == "Interact")) {
				float LastDist = 1000;
				WelnerixEvent CloseObject = null;
				for (int i = 0; i < InteractObjects.Count; i++) {
					if ((InteractObjects[i] 
								&& !InteractObjects[i].gameObject.activeSelf)) {
						TriggerObjects.Remove(InteractObjects[i].gameObject);
						ae.CallEvent("OnDetectTriggerExit", string.Empty);
						InteractObjects.Remove(InteractObjects[i]);
						ae.CallEvent(("OnDetect" + (detector + "Exit")), string.Empty);
						i = (i - 1);
					}
					else {
						if ((InteractObjects[i] != null)) {
							Vector3 dpos = (InteractObjects[i].gameObject.transform.position - base.gameObject.transform.position);
							float dpos_mag = dpos.magnitude;
							if ((dpos_mag < LastDist)) {
								LastDist = dpos_mag;
								CloseObject = InteractObjects[i];
							}
						}
					}
				}
				if ((CloseObject != null)) {
					WelnerixCommon.Instance.ActionForObject = CloseObject.gameObject;
					if ((WelnerixCommon.Instance.MenuForAction == null)) {
						GameObject ag = GameObject.Find("/Welnerix/WelnerixGUI");
						if (ag) {
							foreach (Transform child in ag.gameObject.transform) {
								if ((child.gameObject.name == "Canvas Object Action")) {
									GameObject child2;
									foreach (Transform grandchild in child) {
										child2 = grandchild.gameObject;
										if ((child2.name == "Pulpit")) {
											WelnerixCommon.Instance.MenuForAction = child2;
										}
									}
								}
								if ((child.gameObject.name == "Canvas Object HUD")) {
									GameObject child3;
									foreach (Transform grandchild in child) {
										child3 = grandchild.gameObject;
										if ((child3.name == "Pulpit")) {
											WelnerixCommon.Instance.MenuForFight = child3;
										}
									}
								}
							}
						}
					}
					if (WelnerixCommon.Instance.MenuForAction) {
						GameObject child4;
						foreach (Transform menuChild in WelnerixCommon.Instance.MenuForAction.transform) {
							child4 = menuChild.gameObject;
							if ((child4.name == "Text")) {
								string ttext = CloseObject.FullName;
								if (ttext == string.Empty && CloseObject.ShortcutInDialogs != string.Empty) {
									ttext = CloseObject.ShortcutInDialogs;
								}
								if (ttext == string.Empty) {
									ttext = CloseObject.name;
								}
								child4.GetComponent<UnityEngine.UI.Text>().text = ttext;
								if ((ttext == "player")) {
									child4.GetComponent<UnityEngine.UI.Text>().text = ttext;
								}
							}
						}
						Vector3 point2 = WelnerixCommon.Instance.GameCamera.WorldToScreenPoint(CloseObject.transform.position);
						WelnerixCommon.Instance.MenuForAction.SetActive(value: true);
						WelnerixCommon.Instance.MenuForAction.GetComponent<UnityEngine.UI.Image>().transform.position = point2;
						ae.SetGOInternalValues("ClosestInterativeObject", CloseObject.gameObject, WelnerixCommon.VariableOptions.None);
					}
					if (WelnerixCommon.Instance.MenuForFight) {
						GameObject child5;
						foreach (Transform menuChild in WelnerixCommon.Instance.MenuForFight.transform) {
							child5 = menuChild.gameObject;
							if ((child5.name == "Text")) {
								string ttext = CloseObject.FullName;
								if (ttext == string.Empty && CloseObject.ShortcutInDialogs != string.Empty) {
									ttext = CloseObject.ShortcutInDialogs;
								}
								if (ttext == string.Empty) {
									ttext = CloseObject.name;
								}
								child5.GetComponent<UnityEngine.UI.Text>().text = ttext;
								if ((ttext == "player")) {
									child5.GetComponent<UnityEngine.UI.Text>().text = ttext;
								}
							}
						}
						Vector3 point2 = WelnerixCommon.Instance.GameCamera.WorldToScreenPoint(CloseObject.transform.position);
						WelnerixCommon.Instance.MenuForFight.SetActive(value: true);
						WelnerixCommon.Instance.MenuForFight.GetComponent<UnityEngine.UI.Image>().transform.position = point2;
					}
				}
				else {
					if (WelnerixCommon.Instance.MenuForAction) {
						WelnerixCommon.Instance.MenuForAction.SetActive(value: false);
					}
					if (WelnerixCommon.Instance.MenuForFight) {
						WelnerixCommon.Instance.MenuForFight.SetActive(value: false);
					}
				}
			}
		}

		/// <summary>
		/// Like OnTriggerEnter2D, this only raises events and changes no lists.
		/// </summary>
		public void OnTriggerExit2D(Collider2D other) {
			ae.CallEvent("OnDetectTriggerExit", string.Empty);
			if ((other.gameObject.GetComponent<WelnerixEvent>() != null)) {
				ae.CallEvent(("OnDetect" + (detector + "Exit")), string.Empty);
			}
		}
		/// <summary>
		/// Turns the camera's vertical field of view into a horizontal one with
		/// 2·atan(tan(v/2)·aspect); e.g. 60° at 16:9 gives tan 30° = 0.577, ×1.778 = 1.026, atan =
		/// 45.7°, doubled to about 91.5°.
		/// </summary>
		private float GetCameraHorizontalFOV(Camera c) {
			float vOrthographicSize = Mathf.Tan(((c.fieldOfView * Mathf.Deg2Rad) / 2));
			float v1OrthographicSize = (Mathf.Atan(vOrthographicSize * c.aspect) * 2);
			return (v1OrthographicSize * Mathf.Rad2Deg);
		}
	}
}
