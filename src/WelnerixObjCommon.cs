/*
 * Gives a Unity scene object scripted behaviour. Typed variables in EvNode lists become Lua
 * locals, event scripts run in the shared Lua environment of WelnerixCommon.Instance, and Save
 * calls appended to each chunk write the locals back. Trigger contacts, clicks, menu buttons,
 * skills, quests and Awake all lead to CallEvent, which picks a script from Events by name, checks
 * its conditions and runs it. Inventory, equipment, supplies, quests, class templates, attitudes
 * and the weapon loop share this component's lists. An Owner internal value ties a carried item,
 * gun or projectile to its holder. Most methods need pv, which Conditions and DoStringC2 load.
 */
using UnityEngine;
using LuaInterface;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
 

namespace Welnerix
{

/// <summary>
/// Component whose public lists hold the object's configuration and run-time state. Generated Lua
/// reaches it as this and calls its public getters and save methods by name, so renaming the ones
/// DoStringC2 writes into its text breaks every generated chunk.
/// </summary>
[System.Serializable]

public class WelnerixObjCommon : MonoBehaviour {
  
    public WelnerixEvent ObjInPreview;
    public enum ObjType { Item, Person,Trigger };
    public ObjType objtype = ObjType.Item;
    public Sprite picture;
    /// <summary>
    /// Name of the slot this object occupies when worn. UpdateEquioment, SetOnInItemEquipment and
    /// GetItemInEquipmentSlot compare it with the varname of the holder's EquipmentSlots entries.
    /// SetOnInItemEquipment ignores an item whose value is empty.
    /// </summary>
    public string EquipmentSlot;
	/// <summary>
	/// Read by ItemsAdd when another object takes this one. 0 adds it to the taker's Items, 1 moves
	/// only its Supplies, 2 does both, and any other value adds nothing.
	/// </summary>
	public int supply_type=0;
	public int edit_type;
    /// <summary>
    /// Awake deactivates it when it is set.
    /// </summary>
    public GameObject TextObject;
     
    public Vector3 orgTranslocalScale;
    public Vector3 orgTranslocalPosition;
    public bool orgisKinematic = false;
    public GameObject myprefab;
    public Quaternion orgTranslocalRotation;


    /// <summary>
    /// Aim mode read from the holder (soldierController) in CheckRaycastHit. The shot is aimed from
    /// the holder toward its FirstEnemy internal value, at 0.7 of that enemy's collider height, or
    /// straight ahead when there is no such enemy.
    /// </summary>
    public bool setting_TargetByClick;

    /// <summary>
    /// Aim mode read from the holder in CheckRaycastHit that aims along the holder's forward
    /// direction. Any mode checked after it that is also enabled overrides it.
    /// </summary>
    public bool setting_TargetAtTheFront;

    /// <summary>
    /// Shared WelnerixCommon that holds the Lua environment, the selection, the menu, the dialogs
    /// and the global values. Conditions and DoStringC2 load it from WelnerixCommon.Instance. Call,
    /// CheckActions, AddSkill, AcceptQuest and the weapon code read it as it stands, so it must
    /// already be assigned when they run.
    /// </summary>
    public WelnerixCommon pv;
     
    public System.Guid myGUID = System.Guid.NewGuid();

    public string FullName = string.Empty;
    public string Description = string.Empty;
    public string Keywords = string.Empty;
 
    /// <summary>
    /// Worn-item slots of this object. varname names the slot and go_value is the transform that
    /// items are parented to. o_value is the worn item, and b_value turns true once UpdateEquioment
    /// has placed it. When last_bool is true, the worn object stays hidden.
    /// </summary>
    public List<EvNode> EquipmentSlots = new List<EvNode>(0);

	
	public int startoptions = 0;
	
	/// <summary>
	/// Named, typed variables edited in the inspector. DoStringC2 declares each named entry as a
	/// Lua local and saves it back by its list index. The list must therefore keep its order and
	/// length while a chunk built from it has not yet reached its save lines.
	/// </summary>
	public List<EvNode> LocalValues = new List<EvNode>(0);
    /// <summary>
    /// Entries summed by FindFirstEnemy and GetAttitudeToObject. Type 0 matches a tag held in
    /// s_value, type 1 a specific object in o_value, and type 2 a class symbol in s_value, checked
    /// with ExistClass. f_value is the amount added.
    /// </summary>
    public List<EvNode> Attitudes = new List<EvNode>(0);
    /// <summary>
    /// Object menu entries. CheckActions gives entry n the button at child position n of
    /// pv.MenuForObject when its ViewConditions pass, and ButtonNr runs its Instructions.
    /// </summary>
    public List<UINode> Menu = new List<UINode>(0);
    /// <summary>
    /// Event scripts that CallEvent looks up by Name. repeat, repeat_start and repeat_period turn
    /// an entry into a timed InvokeRepeating.
    /// </summary>
    public List<UINode> Events = new List<UINode>(0);
    /// <summary>
    /// HUD marker objects carrying a PointOfInterestMarker. QuestMarkerGO creates them, and they
    /// are destroyed once their quest leaves Quests or becomes inactive.
    /// </summary>
    public List<GameObject> qMarkers = new List<GameObject>(0);
    /// <summary>
    /// Quests taken on by this object, kept unique by dialog_symbol through AddQuestToList.
    /// CallEvent("OnUpdateQuest") walks this list.
    /// </summary>
    public List<WelnerixDialog> Quests = new List<WelnerixDialog>(0);
    /// <summary>
    /// Class templates searched by the SetT/GetT and SetClass/GetClass methods. Each has a
    /// template_symbol and values, and each value has a class_symbol, LocalValues and Events.
    /// </summary>
    public List<WelnerixCTemplate> classTemplates = new List<WelnerixCTemplate>(0);
    /// <summary>
    /// Skills this object can run. RunSkill uses the first entry whose skill has the given symbol.
    /// For the player, an entry's slot is the UI slot of its cool-down display.
    /// </summary>
    public List<WelnerixElementNode> Skills = new List<WelnerixElementNode>(0);
    public List<WelnerixElementNode> CraftingTypes = new List<WelnerixElementNode>(0);
    /// <summary>
    /// Weapon modes of this item. SetWeaponType selects one by index into currWeapon and
    /// currWeaponId.
    /// </summary>
    public List<WelnerixWeapon> weaponsTypes = new List<WelnerixWeapon>(0);

    /// <summary>
    /// When false, UpdateEquioment keeps this item hidden even while it is worn.
    /// </summary>
    public bool showOnModel = true;
	
	/// <summary>
	/// Set by AnimSetLayerWeight for the FreeHands layer: 1 when the weight is 0, otherwise 0.
	/// </summary>
	public int ItemTypeAnimation;
    
    /// <summary>
    /// Cost of one unit of this object, checked against a buyer's Supplies by CheckToBuy.
    /// </summary>
    public List<WelnerixIngredient> Price=new List<WelnerixIngredient>(0);
    /// <summary>
    /// Resources as symbol and quantity. GetResource reads the first entry with a symbol, while
    /// SetResource and ChangeResource update every entry with it. ItemsAdd merges another object's
    /// entries in.
    /// </summary>
    public List<WelnerixIngredient> Supplies = new List<WelnerixIngredient>(0);
    /// <summary>
    /// Inventory of this object. o_value is the item and select marks it as in use. last_int holds
    /// the number that SetItemInSlotEq returned, which CountSkill turns into the UI object name
    /// Slot plus that number. SetOnInItemEquipment sets it to -100 and SetOffInItemEquipment to -1.
    /// </summary>
    public List<EvNode> Items = new List<EvNode>(0);
    public List<EvNode> ItemsConnections= new List<EvNode>(0);
    /// <summary>
    /// Sub-items of this item, each with its own select flag. UseItem and GetUseItem treat them
    /// like items. UpdateEquioment attaches those that fit a slot the item itself was put in but
    /// does not fit.
    /// </summary>
    public List<EvNode> ItemComponents = new List<EvNode>(0);

    /// <summary>
    /// Like LocalValues, but entries can also be created at run time by the Set...InternalValues
    /// methods. An entry whose options include Temporary is dropped by ClearInternalTmpValues at
    /// the end of the next chunk this object runs.
    /// </summary>
    public List<EvNode> InternalValues = new List<EvNode>(0);
	/// <summary>
	/// Detector spheres created by SetDetector. varname is the name passed in, go_value the sphere
	/// object and f_value its radius.
	/// </summary>
	public List<EvNode> Detectors = new List<EvNode>(0);
   
    public bool ShowTextOnScreen = true;

    public string PersonDefaultVoice="vman";
    /// <summary>
    /// Tag that PlayText puts in brackets in front of the text; it is also stored in
    /// pv.lastshortcut.
    /// </summary>
    public string ShortcutInDialogs = string.Empty;
    public Color TextColorInDialogs=Color.white;

    public List<EvNode> SM_States = new List<EvNode>(0);
	
	/// <summary>
	/// Aim mode read from the holder in CheckRaycastHit. It is applied last, so it wins when
	/// several modes are on. It aims at pv.shootTarget when that is not zero, otherwise along the
	/// camera's forward ray.
	/// </summary>
	public bool setting_TargetInTheMiddleOfTheScreen = true;

     

    private GameObject InteractObject;
    /// <summary>
    /// Set by CallEvent on OnStartUse and cleared on OnEndUse. UpdateGun does nothing while it is
    /// false.
    /// </summary>
    public bool objInUse=false;
    /// <summary>
    /// When true, CheckActions leaves the object menu untouched.
    /// </summary>
    public bool CenterMenu=false;
	 
	
    public bool[] sceneEditor = new bool[10]; 
    public Color sceneEditorColor = new Color(1, 0, 0,0.5f);
    /// <summary>
    /// Maps a button position to the Menu index that CheckActions wired to it, and ButtonNr reads
    /// it. Only positions 0 to 9 receive a click handler.
    /// </summary>
    private int[] step2but = new int[20];
    /// <summary>
    /// Set to 1.5 by GoTo and to the given meters by CloseTo.
    /// </summary>
    public float closeMeters = 1.5f;
    
    /// <summary>
    /// Evaluates a condition script and returns its result as a bool. The script runs as a plain
    /// chunk with only the global this bound, so unlike DoStringC2 it sees none of the LocalValues
    /// as locals. Menu entries and CallEvent use it for ViewConditions.
    /// </summary>
    public bool Conditions(string source)
    {
        // An empty condition passes without touching Lua, and pv is then not loaded.
        if (source == string.Empty) return true;
       
        // Lua allows return only as the last statement of a block, so the appended return true is
        // reached only when the script has no top-level return. To fail, a script returns from
        // inside a block, for example "if x then return false end".
        source = source + "\nreturn true;";
        object[] res = new object[0];
        pv = WelnerixCommon.Instance;
        // Rebinds the shared global this to this component and leaves it bound after the call.
        pv.env["this"] = this;
        // LuaInterface returns the chunk's results as an object array. It is empty only when the
        // script ends with a bare return, which then counts as false.
        res=  pv.env.DoString(source);

        bool retv = false;
        if (res.Length > 0)
        {
            // Lua numbers arrive as double and convert to true when nonzero, so "if x then return
            // 0 end" fails here even though Lua itself treats 0 as true. A nil result arrives as
            // null and converts to false.
            retv = System.Convert.ToBoolean(res[0]);
        }
        return retv;
    }
    

    public int Log(string txt)
    {
        Debug.Log("Log string:"+txt);
        return 1;
    }
    /// <summary>
    /// Write-back target for chunks built by DoStringC2, which emits this:SaveLocalValue followed
    /// by pv.TypeToName of the entry's type. i is the entry's index when the chunk was built, and
    /// varname is not read. An index past the end is ignored and 1 is always returned. The type tag
    /// is rewritten together with the value.
    /// </summary>
    public int SaveLocalValue(int i, string varname, string value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.String;
            LocalValues[i].s_value = value;
        }
       
        return 1;
    }
    public int SaveLocalValue(int i, string varname, WelnerixEvent value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.WelnerixEvent;
            LocalValues[i].o_value = value;
        }
        
        return 1;
    }

    public int SaveLocalValue(int i, string varname, float value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.Float;
            LocalValues[i].f_value = value;
        }
        
        return 1;
    }
    public int SaveLocalValue(int i, string varname, GameObject value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.GameObject;
            LocalValues[i].go_value = value;
        }
        
        return 1;
    }
    public int SaveLocalValue(int i, string varname, AudioClip value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.AudioClip;
            LocalValues[i].audio_value = value;
        }

        return 1;
    }
    public int SaveLocalValue(int i, string varname, Vector3 value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.Vector3;
            LocalValues[i].v3_value = value;
        }
        
        return 1;
    }

    /// <summary>
    /// The As-named variants do the same for one fixed type each. They are what a generated save
    /// line reaches when pv.TypeToName yields that suffix.
    /// </summary>
    public int SaveLocalValueAsString(int i, string varname, string value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.String;
            LocalValues[i].s_value = value;
        }
        
        return 1;
    }
    public int SaveLocalValueAsWelnerixEvent(int i, string varname, WelnerixEvent value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.WelnerixEvent;
            LocalValues[i].o_value = value;
        }
        
        return 1;
    }
    
    public int SaveLocalValueAsFloat(int i, string varname, float value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.Float;
            LocalValues[i].f_value = value;
        }
        
        return 1;
    }
    public int SaveLocalValueAsGameObject(int i, string varname, GameObject value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.GameObject;
            LocalValues[i].go_value = value;
        }
        
        return 1;
    }
    public int SaveLocalValueAsVector3(int i, string varname, Vector3 value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.Vector3;
            LocalValues[i].v3_value = value;
        }
        
        return 1;
    }
    public int SaveLocalValueAsVector2(int i, string varname, Vector2 value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.Vector2;
            LocalValues[i].v2_value = value;
        }
        
        return 1;
    }
    
    public int SaveLocalValueAsBool(int i, string varname, bool value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.Bool;
            LocalValues[i].b_value = value;
        }
        
                
        return 1;
    }
    public int SaveLocalValueAsAudioClip(int i, string varname, AudioClip value)
    {
        if (LocalValues.Count > i)
        {
            LocalValues[i].type = (int)VariableTypeEvent.AudioClip;
            LocalValues[i].audio_value = value;
        }
        
                
        return 1;
    }

    /// <summary>
    /// The same write-back for InternalValues. Generated chunks call these before
    /// ClearInternalTmpValues in the same chunk, so the indexes still match the list the chunk was
    /// built from.
    /// </summary>
    public int SaveInternalValue(int i, string varname, string value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.String;
            InternalValues[i].s_value = value;
        }

        return 1;
    }
    public int SaveInternalValue(int i, string varname, WelnerixEvent value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.WelnerixEvent;
            InternalValues[i].o_value = value;
        }

        return 1;
    }

    public int SaveInternalValue(int i, string varname, float value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.Float;
            InternalValues[i].f_value = value;
        }

        return 1;
    }
    public int SaveInternalValue(int i, string varname, GameObject value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.GameObject;
            InternalValues[i].go_value = value;
        }

        return 1;
    }
    public int SaveInternalValue(int i, string varname, AudioClip value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.AudioClip;
            InternalValues[i].audio_value = value;
        }

        return 1;
    }
    public int SaveInternalValue(int i, string varname, Vector3 value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.Vector3;
            InternalValues[i].v3_value = value;
        }

        return 1;
    }

    public int SaveInternalValueAsString(int i, string varname, string value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.String;
            InternalValues[i].s_value = value;
        }

        return 1;
    }
    public int SaveInternalValueAsWelnerixEvent(int i, string varname, WelnerixEvent value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.WelnerixEvent;
            InternalValues[i].o_value = value;
        }

        return 1;
    }

    public int SaveInternalValueAsFloat(int i, string varname, float value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.Float;
            InternalValues[i].f_value = value;
        }

        return 1;
    }
    public int SaveInternalValueAsGameObject(int i, string varname, GameObject value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.GameObject;
            InternalValues[i].go_value = value;
        }

        return 1;
    }
    public int SaveInternalValueAsVector3(int i, string varname, Vector3 value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.Vector3;
            InternalValues[i].v3_value = value;
        }

        return 1;
    }
    public int SaveInternalValueAsVector2(int i, string varname, Vector2 value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.Vector2;
            InternalValues[i].v2_value = value;
        }

        return 1;
    }

    public int SaveInternalValueAsBool(int i, string varname, bool value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.Bool;
            InternalValues[i].b_value = value;
        }


        return 1;
    }
    public int SaveInternalValueAsAudioClip(int i, string varname, AudioClip value)
    {
        if (InternalValues.Count > i)
        {
            InternalValues[i].type = (int)VariableTypeEvent.AudioClip;
            InternalValues[i].audio_value = value;
        }


        return 1;
    }
    /// <summary>
    /// obj must not be null, since its name is read.
    /// </summary>
    public int Log(GameObject obj)
    {
        Debug.Log("Log GameObject:" + obj.name);
        return 1;
    }
    /// <summary>
    /// True when any GameObject in TriggerObjects has the same name as s. Because names are
    /// compared, a different object with an equal name also counts. s must not be null.
    /// </summary>
    public bool IsContact(WelnerixEvent s)
    {
        for (int a = 0; a < TriggerObjects.Count; a++)
        {
            if (TriggerObjects[a].gameObject.name == s.gameObject.name)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Runs a global Lua function named MyCoroutine with no arguments and casts its first result to
    /// IEnumerator. Returns null when no such function exists. pv must already be set.
    /// </summary>
    public IEnumerator MyCoroutine()
    {
        object[] res = new object[0];
        LuaFunction func = pv.env["MyCoroutine"] as LuaFunction;
        if (func == null) return null;

        res = func.Call();
        return (IEnumerator)res[0];
    }
    /// <summary>
    /// Returns the o_value of the first entry that has both this name and the WelnerixEvent type
    /// tag, or null. An entry with the name but another type is passed over. DoStringC2 emits a
    /// call to this for every object-typed local.
    /// </summary>
    public WelnerixObjCommon GetWelnerixLocalValues(string varname)
    {
        for (int a = 0; a < LocalValues.Count; a++)
        {
            if (LocalValues[a].varname == varname)            
                if (LocalValues[a].type == (int)VariableTypeEvent.WelnerixEvent)
            {
                return LocalValues[a].o_value;
            }
            
        }
        return null;
    }
    public WelnerixObjCommon GetWelnerixInternalValues(string varname)
    {
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
                if (InternalValues[a].type == (int)VariableTypeEvent.WelnerixEvent)
                {
                    return InternalValues[a].o_value;
                }

        }
        return null;
    }
    /// <summary>
    /// Removes only the first entry with this name; later duplicates stay.
    /// </summary>
    public void RemoveInternalValues(string varname)
    {
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
            {
                InternalValues.RemoveAt(a);
                return;
            }
        }
    }
    /// <summary>
    /// Updates the first entry with varname, retyping it and replacing its options, or appends a
    /// new entry when none exists. Because options is replaced, setting a value without options
    /// clears a Temporary flag left by RunSkill. A value set with Temporary is dropped at the end
    /// of the next chunk.
    /// </summary>
    public void SetWelnerixInternalValues(string varname, WelnerixEvent val, WelnerixCommon.VariableOptions options = WelnerixCommon.VariableOptions.None)
    {

        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
            {
                InternalValues[a].type = (int)VariableTypeEvent.WelnerixEvent;
                InternalValues[a].o_value = val;
                InternalValues[a].options =(int) options;
                return;
            }
        }
        EvNode node = new EvNode();
        node.type = (int)VariableTypeEvent.WelnerixEvent;
        node.o_value = val;
        node.varname = varname;
        node.options = (int)options;
        InternalValues.Add(node);
    }
    /// <summary>
    /// The same upsert for a float. The Set...InternalValues methods below differ only in the type
    /// tag and the field written.
    /// </summary>
    public void SetFloatInternalValues(string varname, float val, WelnerixCommon.VariableOptions options = WelnerixCommon.VariableOptions.None)
    {

        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
            {
                InternalValues[a].type = (int)VariableTypeEvent.Float;
                InternalValues[a].f_value = val;
                InternalValues[a].options = (int)options;
                return;
            }
        }
        EvNode node = new EvNode();
        node.type = (int)VariableTypeEvent.Float;
        node.f_value = val;
        node.varname = varname;
        node.options = (int)options;
        InternalValues.Add(node);
    }
    public void SetGOInternalValues(string varname, GameObject val, WelnerixCommon.VariableOptions options = WelnerixCommon.VariableOptions.None)
    {

        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
            {
                InternalValues[a].type = (int)VariableTypeEvent.GameObject;
                InternalValues[a].go_value = val;
                InternalValues[a].options = (int)options;
                return;
            }
        }
        EvNode node = new EvNode();
        node.type = (int)VariableTypeEvent.GameObject;
        node.go_value = val;
        node.varname = varname;
        node.options = (int)options;
        InternalValues.Add(node);
    }
    public void SetVector3InternalValues(string varname, Vector3 val, WelnerixCommon.VariableOptions options = WelnerixCommon.VariableOptions.None)
    {

        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
            {
                InternalValues[a].type = (int)VariableTypeEvent.Vector3;
                InternalValues[a].v3_value = val;
                InternalValues[a].options = (int)options;
                return;
            }
        }
        EvNode node = new EvNode();
        node.type = (int)VariableTypeEvent.Vector3;
        node.v3_value = val;
        node.varname = varname;
        node.options = (int)options;
        InternalValues.Add(node);
    }
    public void SetVector2InternalValues(string varname, Vector2 val, WelnerixCommon.VariableOptions options = WelnerixCommon.VariableOptions.None)
    {

        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
            {
                InternalValues[a].type = (int)VariableTypeEvent.Vector2;
                InternalValues[a].v2_value = val;
                InternalValues[a].options = (int)options;
                return;
            }
        }
        EvNode node = new EvNode();
        node.type = (int)VariableTypeEvent.Vector2;
        node.v2_value = val;
        node.varname = varname;
        node.options = (int)options;
        InternalValues.Add(node);
    }
    public void SetBoolInternalValues(string varname, bool val, WelnerixCommon.VariableOptions options = WelnerixCommon.VariableOptions.None)
    {

        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
            {
                InternalValues[a].type = (int)VariableTypeEvent.Bool;
                InternalValues[a].b_value = val;
                InternalValues[a].options = (int)options;
                return;
            }
        }
        EvNode node = new EvNode();
        node.type = (int)VariableTypeEvent.Bool;
        node.b_value = val;
        node.varname = varname;
        node.options = (int)options;
        InternalValues.Add(node);
    }
    public void SetAudioClipInternalValues(string varname, AudioClip val, WelnerixCommon.VariableOptions options = WelnerixCommon.VariableOptions.None)
    {

        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
            {
                InternalValues[a].type = (int)VariableTypeEvent.AudioClip;
                InternalValues[a].audio_value = val;
                InternalValues[a].options = (int) options;
                return;
            }
        }
        EvNode node = new EvNode();
        node.type = (int)VariableTypeEvent.AudioClip;
        node.audio_value = val;
        node.varname = varname;
        node.options = (int)options;
        InternalValues.Add(node);
    }
    /// <summary>
    /// Looks up an object in contact by its GameObject name. The first match in InteractObjects
    /// wins, and null means none.
    /// </summary>
    public WelnerixObjCommon GetInteractive(string varname)
    {
        for (int a = 0; a < InteractObjects.Count; a++)
        { 
            if (InteractObjects[a].gameObject.name == varname)
            {
                return InteractObjects[a];
            }
        }
            return null;
    }
    /// <summary>
    /// Getter that DoStringC2's generated locals call. Returns null when no entry has both the name
    /// and the GameObject type.
    /// </summary>
    public GameObject GetGOLocalValues(string varname)
    {
        for (int a = 0; a < LocalValues.Count; a++)
        {
            if (LocalValues[a].varname == varname)            
                            if (LocalValues[a].type == (int)VariableTypeEvent.GameObject)
                {
                    return LocalValues[a].go_value;
                }
            
        }
        return null;
    }
    /// <summary>
    /// An absent or differently typed entry gives Vector3.zero, the same as a stored zero vector.
    /// The Vector2, bool and AudioClip getters fall back to zero, false and null in the same way.
    /// </summary>
    public Vector3 GetVector3LocalValues(string varname)
    {
        for (int a = 0; a < LocalValues.Count; a++)
        {
            if (LocalValues[a].varname == varname)
                if (LocalValues[a].type == (int)VariableTypeEvent.Vector3)
                {
                    return LocalValues[a].v3_value;
                }
        }
        return Vector3.zero;
    }
    public Vector2 GetVector2LocalValues(string varname)
    {
        for (int a = 0; a < LocalValues.Count; a++)
        {
            if (LocalValues[a].varname == varname)
                if (LocalValues[a].type == (int)VariableTypeEvent.Vector2)
                {
                    return LocalValues[a].v2_value;
                }
        }
        return Vector2.zero;
    }
    public bool GetBoolLocalValues(string varname)
    {
        for (int a = 0; a < LocalValues.Count; a++)
        {
            if (LocalValues[a].varname == varname)
                if (LocalValues[a].type == (int)VariableTypeEvent.Bool)
                {
                    return LocalValues[a].b_value;
                }
        }
        return false;
    }
    public AudioClip GetACLocalValues(string varname)
    {
        for (int a = 0; a < LocalValues.Count; a++)
        {
            if (LocalValues[a].varname == varname)
                if (LocalValues[a].type == (int)VariableTypeEvent.AudioClip)
                {
                    return LocalValues[a].audio_value;
                }
        }
        return null;
    }
    /// <summary>
    /// These internal-value getters mirror the local-value ones; generated chunks call them for
    /// each object-typed internal entry.
    /// </summary>
    public GameObject GetGOInternalValues(string varname)
    {
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
                if (InternalValues[a].type == (int)VariableTypeEvent.GameObject)
                {
                    return InternalValues[a].go_value;
                }

        }
        return null;
    }
    public Vector3 GetVector3InternalValues(string varname)
    {
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
                if (InternalValues[a].type == (int)VariableTypeEvent.Vector3)
                {
                    return InternalValues[a].v3_value;
                }
        }
        return Vector3.zero;
    }
    public Vector2 GetVector2InternalValues(string varname)
    {
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
                if (InternalValues[a].type == (int)VariableTypeEvent.Vector2)
                {
                    return InternalValues[a].v2_value;
                }
        }
        return Vector2.zero;
    }
    public bool GetBoolInternalValues(string varname)
    {
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
                if (InternalValues[a].type == (int)VariableTypeEvent.Bool)
                {
                    return InternalValues[a].b_value;
                }
        }
        return false;
    }
    public AudioClip GetACInternalValues(string varname)
    {
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname == varname)
                if (InternalValues[a].type == (int)VariableTypeEvent.AudioClip)
                {
                    return InternalValues[a].audio_value;
                }
        }
        return null;
    }


    /// <summary>
    /// Registers this object as this, the first selected object as selected, and the first object
    /// in contact as interactObj in pv.ObjectsForLua. DoStringC2 calls it first, so its loop over
    /// WelnerixForLua declares selected and interactObj as locals. A name is registered only when
    /// its object and component exist.
    /// </summary>
    public void SetVariableforLua()
    {
        pv.ObjectsForLua.SetWelnerixForLua("this", gameObject.GetComponent<WelnerixEvent>());
        if ((pv.Selected!=null)&&(pv.Selected.Count>0) && (pv.Selected[0] != null) && (pv.Selected[0].GetComponent<WelnerixEvent>() != null))
        {
            pv.ObjectsForLua.SetWelnerixForLua("selected", pv.Selected[0].GetComponent<WelnerixEvent>());
        }
        if ((InteractObjects != null) && (InteractObjects.Count > 0) && (InteractObjects[0] != null) && (InteractObjects[0].gameObject.GetComponent<WelnerixEvent>() != null))
        {
            pv.ObjectsForLua.SetWelnerixForLua("interactObj", InteractObjects[0].gameObject.GetComponent<WelnerixEvent>());
        }
    }
    /// <summary>
    /// Coroutine that RunSkill starts for an OnSkillStart event. After time_delay seconds it adds
    /// the skill to runskills and marks it active. For skill types other than 1 and 2 it builds a
    /// detector sphere named detector_name. For type 1 it spawns the prefabs listed in the skill's
    /// LocalValues, then runs instAfter as a new chunk.
    /// </summary>
    public IEnumerator StartSkillAfter(string detector_name,WelnerixSkill skill,string instAfter)
    {
        yield return new WaitForSeconds(skill.time_delay);

        runskills.Add(skill);
        skill.skill_active = true;
        if ((skill.skill_type != 2) && (skill.skill_type != 1))
        {
            SetDetector(detector_name, skill);
        }
        WelnerixMovement am = null;
        
        for (int lv = 0; lv < skill.LocalValues.Count; lv++)
        {
            if ((skill.skill_type == 1) && (skill.LocalValues[lv].varname == "startskillprefab"))
            {
                // A startskillprefab value spawns an effect through pv.SpawnForLaunch at offset
                // zero from this object and destroys it after one second.
                GameObject cgo = pv.SpawnForLaunch(skill.LocalValues[lv].go_value, gameObject, new Vector3(0.0f, 0.0f, 0.0f));
                Object.DestroyObject(cgo, 1.0f);
            }
            if ((skill.skill_type == 1) && (skill.LocalValues[lv].varname == "skillprefab"))
            {
                // A skillprefab value spawns the projectile at offset (3, 1, 0). It hands it the
                // skill and an Owner entry pointing here, then launches it with launch_speed
                // through WelnerixMovement.
                GameObject cgo = pv.SpawnForLaunch(skill.LocalValues[lv].go_value, gameObject, new Vector3(3.0f, 1.0f, 0.0f));
                
                
                WelnerixElementNode aen = new WelnerixElementNode();
                aen.skill = skill;
                cgo.GetComponent<WelnerixEvent>().Skills.Add(aen);

                // With Owner set, the projectile's own OnTriggerEnter returns at once. Other
                // objects' trigger handlers record the caster instead of the projectile, and the
                // caster ignores contact with it.
                EvNode addowner = new EvNode();
                addowner.type = (int)VariableTypeEvent.WelnerixEvent;
                addowner.varname = "Owner";
                addowner.o_value = (WelnerixEvent)this;
                cgo.GetComponent<WelnerixEvent>().InternalValues.Add(addowner);

                // The skillprefab must carry WelnerixEvent and WelnerixMovement.
                am = cgo.GetComponent<WelnerixMovement>();
                am.skill = skill;
                am.Launch(skill.launch_speed, (WelnerixEvent)this);
            }
        }
        if (instAfter != string.Empty)
        {
            StartCoroutine( DoStringC(instAfter));
        }
        
    }
    /// <summary>
    /// Coroutine that ends a skill. With time -1 it waits time_uptime plus time_delay seconds.
    /// RunSkill starts it together with StartSkillAfter, so the skill stays active for time_uptime
    /// seconds: delay 0.5 and uptime 2 make it run from 0.5 s to 2.5 s after RunSkill. Any other
    /// time is waited instead. It then removes the detector, plays the end effect, runs instAfter
    /// and takes the skill off runskills.
    /// </summary>
    public IEnumerator DestroySkillAfter(string detector_name,WelnerixSkill skill, string instAfter,GameObject skillprefab=null,float time=-1)
    {
        if (time == -1)
        {

            // A zero uptime still yields one frame before the wait that follows.
            if (skill.time_uptime == 0) yield return null;
            yield return new WaitForSeconds(skill.time_uptime + skill.time_delay);
        }
        else
        {
            if (time == 0) yield return null;
            yield return new WaitForSeconds(time);
        }
        // Types 1 and 2 never got a detector in StartSkillAfter, so none is removed for them.
        if ((skill.skill_type != 2) && (skill.skill_type != 1))
        {
            DelDetector(detector_name);
        }
        
        for (int lv = 0; lv < skill.LocalValues.Count; lv++)
        {
            // Only the first endskillprefab entry is considered. With a skillprefab object, it
            // spawns the end effect at that object's position and rotation, hides the object, and
            // destroys it after 0.1 s and the effect after 1 s. Without skillprefab nothing is
            // spawned.
            if ((skill.LocalValues[lv].varname == "endskillprefab"))
            {

                if (skillprefab)
                {
                    GameObject cgo = pv.SpawnForLaunch(skill.LocalValues[lv].go_value, skillprefab, new Vector3(0.0f, 0.0f, 0.0f));
                    cgo.gameObject.transform.position = skillprefab.transform.position;
                    cgo.gameObject.transform.localRotation = skillprefab.transform.localRotation;
                    skillprefab.gameObject.SetActive(false);
                    Object.DestroyObject(skillprefab, 0.1f);
                    Object.DestroyObject(cgo, 1.0f);
                }
                break;
            }
        }
        if (instAfter != string.Empty)
        {
            StartCoroutine(DoStringC(instAfter));
        }
        // List.Remove drops one occurrence, so a skill started twice stays listed until its second
        // end, while skill_active already turns false at the first.
        runskills.Remove(skill);
        skill.skill_active = false;
    }
    /// <summary>
    /// Drops every entry whose options include Temporary; a-- keeps the loop on the element that
    /// shifts into the freed index. DoStringC2 appends this call after the internal save lines,
    /// because removing entries first would shift the indexes those saves use.
    /// </summary>
    public void ClearInternalTmpValues()
    {
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if ((InternalValues[a].options & (int)WelnerixCommon.VariableOptions.Temporary) == (int)WelnerixCommon.VariableOptions.Temporary)
            {
                InternalValues.RemoveAt(a);
                a--;
            }
        }
    }
    /// <summary>
    /// Lets callers use StartCoroutine. Unity runs a coroutine's first step inside StartCoroutine,
    /// so the chunk runs at once and nothing waits a frame. CallEvent calls DoStringC2 directly for
    /// inactive objects because Unity cannot start coroutines on them.
    /// </summary>
    public  IEnumerator DoStringC(string source)
    {
        DoStringC2(source);
        yield break;
    }
    /// <summary>
    /// Builds one Lua chunk around source and runs it. For every named LocalValue, InternalValue,
    /// registered Lua object other than this, and global value, a declaration is prepended and a
    /// save call is appended. The body therefore sees the values as variables, and its changes are
    /// stored back by list index. Each chunk becomes its own function and Lua coroutine, numbered
    /// by pv.GetNexCourFuncNr.
    /// </summary>
    public void DoStringC2(string source)
    {
        // pv is taken from WelnerixCommon.Instance here because SetVariableforLua and every
        // generated line below go through it.
        pv = WelnerixCommon.Instance;
        
       
        SetVariableforLua();

        // Starts with a newline so the first save call never joins the last line of the body.
        string zapuscode = "\n";
        
        // Example: LocalValues [hp Float 3, label String "a"] with body "hp = hp - 1" give "local
        // label='a'", then "local hp=3", then the body. Save calls follow: this:SaveLocalValue
        // plus the type name, with (0,'hp',hp) and (1,'label',label), so entry 0 is stored as 2.
        // Each declaration goes in front of the text so far, which places later entries above
        // earlier ones.
        for (int a = 0; a < LocalValues.Count; a++)
        {
            // Entries with an empty name are neither declared nor saved.
            if (LocalValues[a].varname.Length > 0)
            {
                if (LocalValues[a].type == (int)VariableTypeEvent.String)
                {
                    // String values are placed between single quotes, escaped by LuaQuote.
                    source = "local " + LocalValues[a].varname + "='" + WelnerixDialog.LuaQuote(LocalValues[a].s_value) + "'\n" + source;
                }
                else
                    if (LocalValues[a].type == (int)VariableTypeEvent.WelnerixEvent)
                {
                    // Object-typed values are fetched through the getters by name when the chunk
                    // runs, so a duplicate name reads the first entry of that type.
                    source = "local " + LocalValues[a].varname + "=this:GetWelnerixLocalValues('" + LocalValues[a].varname + "')\n" + source;
                }
                else
                    if (LocalValues[a].type == (int)VariableTypeEvent.Float)
                {
                    // Floats are written as literals, so the Lua local holds a copy taken when the
                    // chunk is built. They are written as Lua reads them, whatever the culture.
                    source = "local " + LocalValues[a].varname + "=" + LocalValues[a].f_value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\n" + source;
                }
                else
                    if (LocalValues[a].type == (int)VariableTypeEvent.GameObject)
                {
                    source = "local " + LocalValues[a].varname + "=this:GetGOLocalValues('" + LocalValues[a].varname + "')\n" + source;
                }
                else
                    if (LocalValues[a].type == (int)VariableTypeEvent.Vector3)
                {
                    source = "local " + LocalValues[a].varname + "=this:GetVector3LocalValues('" + LocalValues[a].varname + "')\n" + source;
                }
                else
                    if (LocalValues[a].type == (int)VariableTypeEvent.Vector2)
                {
                    source = "local " + LocalValues[a].varname + "=this:GetVector2LocalValues('" + LocalValues[a].varname + "')\n" + source;
                }
                else
                    if (LocalValues[a].type == (int)VariableTypeEvent.Bool)
                {
                    source = "local " + LocalValues[a].varname + "=this:GetBoolLocalValues('" + LocalValues[a].varname + "')\n" + source;
                }
                else
                    if (LocalValues[a].type == (int)VariableTypeEvent.AudioClip)
                {
                    source = "local " + LocalValues[a].varname + "=this:GetACLocalValues('" + LocalValues[a].varname + "')\n" + source;
                }               

                // The save call carries the index a from build time. It passes whatever the Lua
                // variable of that name holds at the end of the body.
                zapuscode+= "this:SaveLocalValue"+ pv.TypeToName(LocalValues[a].type) + "(" + a + ",'" + LocalValues[a].varname + "'," + LocalValues[a].varname + ")\n";
                
            }
        }
        // These declarations land above the LocalValues ones. A LocalValue with the same name
        // therefore shadows the InternalValue in the body, and both save calls then read the
        // LocalValue's variable.
        for (int a = 0; a < InternalValues.Count; a++)
        {
            if (InternalValues[a].varname.Length > 0)
            {
                if (InternalValues[a].type == (int)VariableTypeEvent.String)
                {
                    source = "local " + InternalValues[a].varname + "='" + WelnerixDialog.LuaQuote(InternalValues[a].s_value) + "'\n" + source;
                }
                else
                    if (InternalValues[a].type == (int)VariableTypeEvent.WelnerixEvent)
                {
                    source = "local " + InternalValues[a].varname + "=this:GetWelnerixInternalValues('" + InternalValues[a].varname + "')\n" + source;
                }
                else
                    if (InternalValues[a].type == (int)VariableTypeEvent.Float)
                {
                    source = "local " + InternalValues[a].varname + "=" + InternalValues[a].f_value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\n" + source;
                }
                else
                    if (InternalValues[a].type == (int)VariableTypeEvent.GameObject)
                {
                    source = "local " + InternalValues[a].varname + "=this:GetGOInternalValues('" + InternalValues[a].varname + "')\n" + source;
                }
                else
                    if (InternalValues[a].type == (int)VariableTypeEvent.Vector3)
                {
                    source = "local " + InternalValues[a].varname + "=this:GetVector3InternalValues('" + InternalValues[a].varname + "')\n" + source;
                }
                else
                    if (InternalValues[a].type == (int)VariableTypeEvent.Vector2)
                {
                    source = "local " + InternalValues[a].varname + "=this:GetVector2InternalValues('" + InternalValues[a].varname + "')\n" + source;
                }
                else
                    if (InternalValues[a].type == (int)VariableTypeEvent.Bool)
                {
                    source = "local " + InternalValues[a].varname + "=this:GetBoolInternalValues('" + InternalValues[a].varname + "')\n" + source;
                }
                else
                    if (InternalValues[a].type == (int)VariableTypeEvent.AudioClip)
                {
                    source = "local " + InternalValues[a].varname + "=this:GetACInternalValues('" + InternalValues[a].varname + "')\n" + source;
                }

                zapuscode += "this:SaveInternalValue" + pv.TypeToName(InternalValues[a].type) + "(" + a + ",'" + InternalValues[a].varname + "'," + InternalValues[a].varname + ")\n";

            }
        }
        zapuscode+= "this:ClearInternalTmpValues()";
        // Registered Lua objects: this is skipped because the chunk binds this itself. Objects are
        // read through App getters, strings are quoted, and float entries are written from their
        // s_value text. Each is saved back through App:SaveWelnerixForLua plus the type name.
        for (int a = 0; a < pv.ObjectsForLua.WelnerixForLua.Count; a++)
        {
            if ((pv.ObjectsForLua.WelnerixForLua[a].varname.Length > 0) && (pv.ObjectsForLua.WelnerixForLua[a].varname != "this"))
            {
                if (pv.ObjectsForLua.WelnerixForLua[a].type == (int)VariableTypeEvent.String)
                {
                    source = "local " + pv.ObjectsForLua.WelnerixForLua[a].varname + "='" + WelnerixDialog.LuaQuote(pv.ObjectsForLua.WelnerixForLua[a].s_value) + "'\n" + source;
                }
                else
                    if (pv.ObjectsForLua.WelnerixForLua[a].type == (int)VariableTypeEvent.WelnerixEvent)
                {
                    source = "local " + pv.ObjectsForLua.WelnerixForLua[a].varname + "=App:GetWelnerixForLua('" + pv.ObjectsForLua.WelnerixForLua[a].varname + "')\n" + source;
                }
                else
                    if (pv.ObjectsForLua.WelnerixForLua[a].type == (int)VariableTypeEvent.GameObject)
                {
                    source = "local " + pv.ObjectsForLua.WelnerixForLua[a].varname + "=App:GetGOForLua('" + pv.ObjectsForLua.WelnerixForLua[a].varname + "')\n" + source;
                }
                else
                if (pv.ObjectsForLua.WelnerixForLua[a].type == (int)VariableTypeEvent.Float)
                {
                    source = "local " + pv.ObjectsForLua.WelnerixForLua[a].varname + "=" + pv.ObjectsForLua.WelnerixForLua[a].s_value + "\n" + source;
                }
                
                
                zapuscode += "App:SaveWelnerixForLua"+ pv.TypeToName(pv.ObjectsForLua.WelnerixForLua[a].type) + "(" + a + ",'" + pv.ObjectsForLua.WelnerixForLua[a].varname + "'," + pv.ObjectsForLua.WelnerixForLua[a].varname + ")\n";
                
               
              
            }
        }
        // Global values are assigned as Lua globals rather than declared local. Their values stay
        // in the shared environment after the chunk and are visible to other chunks. The save
        // calls copy them back into pv.GlobalValues by index.
        for (int a = 0; a < pv.GlobalValues.Count; a++)
        {
            if (pv.GlobalValues[a].varname.Length > 0)
            {
                if (pv.GlobalValues[a].type == (int)VariableTypeEvent.String)
                {
                    source = string.Empty + pv.GlobalValues[a].varname + "='" + WelnerixDialog.LuaQuote(pv.GlobalValues[a].s_value) + "'\n" + source;
                }
                else
                    if (pv.GlobalValues[a].type == (int)VariableTypeEvent.WelnerixEvent)
                {
                    source = string.Empty + pv.GlobalValues[a].varname + "=App:GetWelnerixGlobalValues('" + pv.GlobalValues[a].varname + "')\n" + source;
                }
                else
                    if (pv.GlobalValues[a].type == (int)VariableTypeEvent.Float)
                {
                    source = string.Empty + pv.GlobalValues[a].varname + "=" + pv.GlobalValues[a].f_value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\n" + source;
                }
                else
                    if (pv.GlobalValues[a].type == (int)VariableTypeEvent.GameObject)
                {
                    source = string.Empty + pv.GlobalValues[a].varname + "=App:GetGOGlobalValues('" + pv.GlobalValues[a].varname + "')\n" + source;
                }
                else
                    if (pv.GlobalValues[a].type == (int)VariableTypeEvent.Vector3)
                {
                    source = string.Empty + pv.GlobalValues[a].varname + "=App:GetVector3GlobalValues('" + pv.GlobalValues[a].varname + "')\n" + source;
                }
                else
                    if (pv.GlobalValues[a].type == (int)VariableTypeEvent.Vector2)
                {
                    source = string.Empty + pv.GlobalValues[a].varname + "=App:GetVector2GlobalValues('" + pv.GlobalValues[a].varname + "')\n" + source;
                }
                else
                    if (pv.GlobalValues[a].type == (int)VariableTypeEvent.Bool)
                {
                    source = string.Empty + pv.GlobalValues[a].varname + "=App:GetBoolGlobalValues('" + pv.GlobalValues[a].varname + "')\n" + source;
                }
                else
                    if (pv.GlobalValues[a].type == (int)VariableTypeEvent.AudioClip)
                {
                    source = string.Empty + pv.GlobalValues[a].varname + "=App:GetACGlobalValues('" + pv.GlobalValues[a].varname + "')\n" + source;
                }

                zapuscode += "App:SaveGlobalValue" + pv.TypeToName(pv.GlobalValues[a].type) + "(" + a + ",'" + pv.GlobalValues[a].varname + "'," + pv.GlobalValues[a].varname + ")\n";

            }
        }
        // Each chunk gets its own number. The component is stored in the Lua global this plus that
        // number, and the function copies it into this when it starts.
        int cour = pv.GetNexCourFuncNr();
        pv.env["this"+cour] = gameObject.GetComponent<WelnerixEvent>();
        // A script that ends is dead at once and frees its slot. A script that yields on its own
        // stops there. The rest of its body and the write-back then run only if co plus the number
        // is resumed later.
        source = " \r\n\t\tfunction mainfunc"+ cour + "()\r\n\t\t\tthis=this"+ cour + "\r\n\t\t\t" +source+zapuscode+"\r\n\t\t\tend \r\n\t\t\tco"+ cour + "=coroutine.create(mainfunc"+ cour + ")\r\n\t\t\tcoroutine.resume(co"+ cour + ")\r\n\t\t\t";
        // DoString is an ordinary method that returns an enumerator, so calling it runs the text
        // now even though its result is dropped. Because the body runs under coroutine.resume, a
        // Lua runtime error inside it comes back as resume's result and is discarded. A syntax
        // error in the assembled text fails pv.env.DoString.
        DoString(source);
    }
    /// <summary>
    /// Runs source directly in the shared environment with no locals and no write-back; an empty
    /// string does nothing. Returns an empty enumerator so the call can also be passed to
    /// StartCoroutine.
    /// </summary>
    public IEnumerator DoString(string source)
    {
        if (source != string.Empty)
        {
            pv.env.DoString(source);
        }
       
        return new object[0].GetEnumerator();
    }

    /// <summary>
    /// Condition check that wraps source in a Lua function named conditions and reports the outcome
    /// through the global res as '1' or '0'. Returns 1 only when the function returned exactly
    /// true. It reads pv as it stands.
    /// </summary>
    private int ConditionsOld(string source)
    {
        if (source == string.Empty) return 1;

        source = source + "\nreturn true;";
        pv.env["this"] = this;
        string returncode = "0";
        pv.env["res"] = returncode;
        source = "\r\nfunction conditions () \r\n" + source + "\r\n    end\r\nif conditions ()==true then res='1' else res='0' end";
        pv.env.DoString(source);
        returncode = pv.env.GetString("res");

        if (returncode == "1")
        {
            return 1;
        }
        return 0;
    }



    /// <summary>
    /// Handles a 3D trigger contact. An owned object, such as a carried item or a launched
    /// projectile, reacts to nothing. A contact with an owned object is recorded as a contact with
    /// its owner, so an owner touching its own item or projectile is ignored. The contact is added
    /// to TriggerObjects and LastDetectTrigger before OnTriggerEnter fires, and an unowned
    /// WelnerixEvent also becomes an interact object.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (gameObject == other.gameObject)
        {
            return;
        }
        if (gameObject.GetComponent<WelnerixEvent>())
        {
            WelnerixEvent aps = gameObject.GetComponent<WelnerixEvent>();
            for (int a = 0; a < aps.InternalValues.Count; a++)
            {
                // Owner is tested with Unity's object truth check, so an owner that was destroyed
                // counts as no owner.
                if ((aps.InternalValues[a].varname == "Owner") && (aps.InternalValues[a].o_value))
                {
                    return;
                }
            }
        }
        GameObject otherobj = other.gameObject; 

        if (other.gameObject.GetComponent<WelnerixEvent>())
        {
            WelnerixEvent aps = other.gameObject.GetComponent<WelnerixEvent>();
            for (int a = 0; a < aps.InternalValues.Count; a++)
            {
                if ((aps.InternalValues[a].varname == "Owner") && (aps.InternalValues[a].o_value))
                {
                    otherobj = aps.InternalValues[a].o_value.gameObject;
                    break;
                }
            }
        }
        if (otherobj == gameObject)
        {
            return;
        }
        // TriggerObjects gets one entry per enter with no duplicate check. An object entering
        // through two colliders is listed twice until both exit.
        TriggerObjects.Add(otherobj);
        SetGOInternalValues("LastDetectTrigger", otherobj);
        CallEvent("OnTriggerEnter");
        // Only objects that are not themselves owned become interact objects. After the Owner
        // substitution above, this is normally the holder rather than its item.
        if ((otherobj.GetComponent<WelnerixEvent>() != null)&&((otherobj.GetComponent<WelnerixEvent>().GetWelnerixInternalValues("Owner")==null))) 
        {
          
            // Added without a duplicate check, like TriggerObjects.
            InteractObjects.Add(otherobj.GetComponent<WelnerixEvent>());

            // Death retags a person as TriggerWelnerix, after which it no longer updates
            // LastDetectPerson.
            if ((otherobj.gameObject.tag == "PersonWelnerix") || (otherobj.gameObject.tag == "Player"))
            {
                
                 SetWelnerixInternalValues("LastDetectPerson", otherobj.GetComponent<WelnerixEvent>());
                
            }
            if ((otherobj.gameObject.tag == "ItemWelnerix"))
            {
                SetWelnerixInternalValues("LastDetectItem", otherobj.GetComponent<WelnerixEvent>());
            }
            // LastDetectInteract is set for every interact object, while LastDetectPerson and
            // LastDetectItem depend on the tag.
            SetWelnerixInternalValues("LastDetectInteract", otherobj.GetComponent<WelnerixEvent>());
            CallEvent("OnInteractEnter");
           
        }
    }
    /// <summary>
    /// Handles the end of a 3D contact. The leaving object, or its owner, loses one entry in
    /// TriggerObjects and OnTriggerExit fires. If it has a WelnerixEvent, it leaves
    /// InteractObjects, LastDetectInteract is cleared when it pointed there, and OnInteractExit
    /// fires.
    /// </summary>
    public void OnTriggerExit(Collider other)
    {
        // As on enter, a contact with an owned object counts as a contact with its owner.
        GameObject otherobj = other.gameObject;
        if (other.gameObject.GetComponent<WelnerixEvent>() && other.gameObject.GetComponent<WelnerixEvent>().GetWelnerixInternalValues("Owner"))
        {
            otherobj = other.gameObject.GetComponent<WelnerixEvent>().GetWelnerixInternalValues("Owner").gameObject;
        }
        TriggerObjects.Remove(otherobj);
        CallEvent("OnTriggerExit");
        if (otherobj.GetComponent<WelnerixEvent>() != null)
        {
            if (GetWelnerixInternalValues("LastDetectInteract") == otherobj.GetComponent<WelnerixEvent>())
            {
                SetWelnerixInternalValues("LastDetectInteract", null); 
            }   
            // List.Remove takes out one occurrence, matching the one added on enter.
            InteractObjects.Remove(otherobj.GetComponent<WelnerixEvent>());
            CallEvent("OnInteractExit");
           
        }
    }
    /// <summary>
    /// 2D counterpart with no Owner handling and no LastDetect values: the other object is listed
    /// as it is.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D other)
    {
        TriggerObjects.Add(other.gameObject);
        CallEvent("OnTriggerEnter");
        if (other.gameObject.GetComponent<WelnerixEvent>() != null)
        {
            InteractObjects.Add(other.gameObject.GetComponent<WelnerixEvent>());
            CallEvent("OnInteractEnter");
        }
    }
    /// <summary>
    /// Fires OnTriggerStay, plus OnInteractStay for WelnerixEvent objects, on every physics step
    /// that a 2D contact lasts. A matching event script runs that often.
    /// </summary>
    public void OnTriggerStay2D(Collider2D other)
    {
        CallEvent("OnTriggerStay");
        if (other.gameObject.GetComponent<WelnerixEvent>() != null)
        {
            CallEvent("OnInteractStay");

        }
    }
    /// <summary>
    /// Removes one listed occurrence, as the 3D exit does.
    /// </summary>
    public void OnTriggerExit2D(Collider2D other)
    {
        TriggerObjects.Remove(other.gameObject);
        CallEvent("OnTriggerExit");
        if (other.gameObject.GetComponent<WelnerixEvent>() != null)
        {
            InteractObjects.Remove(other.gameObject.GetComponent<WelnerixEvent>());
            CallEvent("OnInteractExit");

        }
    }
    /// <summary>
    /// Fires the event named e; OnStartUse and OnEndUse also set objInUse. The first Events entry
    /// named e whose conditions pass runs, with addinst prepended on its own line. If none runs,
    /// addinst runs by itself, which is how callers pass instructions with an empty e.
    /// OnUpdateQuest also runs the OnUpdateQuest node of each unfinished quest.
    /// </summary>
    public void CallEvent(string e,string addinst="")
    {
        if (e== "OnStartUse")
        {
            objInUse = true;
        }
        if (e == "OnEndUse")
        {
            objInUse = false;
        }
        bool zgo = false;
        if (e != string.Empty)
        {
            for(int a=0; a < Events.Count; a++ )
            {
                if (Events[a].Name == e) 
                {
                    // A repeating entry not yet scheduled is scheduled instead of run. i takes the
                    // lowest number from 1 to 3 that no repeating entry holds. OnInvokeRepeating
                    // plus i is invoked after repeat_start and then every repeat_period seconds,
                    // and CallEvent returns. With numbers 1 and 3 in use the entry gets 2; with
                    // all three in use the loop leaves i at 4. Once numbered, the entry runs
                    // normally when called.
                    if ((Events[a].repeat) && (Events[a].repeat_nr == 0))
                    {
                        int i =1;
                        for (i = 1; i < 4; i++)
                        {
                            bool taken = false;
                            for (int b = 0; b < Events.Count; b++)
                            {
                                if ((Events[b].repeat) && (Events[b].repeat_nr == i))
                                {
                                    taken = true;
                                    break;
                                }
                            }
                            if (!taken)
                            {
                                break;
                            }
                        }
                        InvokeRepeating("OnInvokeRepeating" + i, Events[a].repeat_start, Events[a].repeat_period);
                        Events[a].repeat_nr = i;
                        return;
                    }
                    // When the conditions fail, the loop goes on to later entries with the same
                    // name.
                    if (Conditions(Events[a].ViewConditions))
                    {
                        if (addinst!=string.Empty)
                        {
                            addinst = addinst + System.Environment.NewLine;
                        }
                        // With both parts empty nothing runs, and zgo stays false.
                        if (addinst +Events[a].Instructions == string.Empty)
                        {
                            break;
                        }
                        else
                        {
                            zgo = true;
                        }


                        // Coroutines cannot start on inactive objects, so those run the chunk
                        // directly. Either way it runs before CallEvent returns.
                        if (gameObject.activeSelf)
                        { 
                            StartCoroutine(DoStringC(addinst+Events[a].Instructions));
                        }
                        else
                        {
                            DoStringC2(addinst + Events[a].Instructions);
                        }
                        break;


                    }

                }
            }
        }
		// For OnUpdateQuest, each listed quest whose QuestStatus is neither completed nor rewarded
		// runs its first dialog element whose u_node is named OnUpdateQuest, with addinst in
		// front. In this case addinst is never also run on its own.
		if (e == "OnUpdateQuest")
			{
			foreach(WelnerixDialog q in Quests)
			{
				if ((q!=null)&&(q.GetStringLocalValues("QuestStatus")!="completed")&&(q.GetStringLocalValues("QuestStatus") != "rewarded"))
				{
				
					foreach (DialogElement d in q.elements)
					{
						
						if ((d.u_node != null) && (d.u_node.Name == "OnUpdateQuest"))
						{
							if (gameObject.activeSelf)
							{
								StartCoroutine(DoStringC(addinst + '\n' + d.u_node.Instructions));
							}
							else
							{
								DoStringC2(addinst + '\n' + d.u_node.Instructions);
							}
							break;
						}
					}
			}
			}
			}
			else
			if ((addinst!=string.Empty)&&(!zgo))
			{
            if (gameObject.activeSelf)
            {
                StartCoroutine(DoStringC(addinst));
            }
            else
            {
                DoStringC2(addinst);
            }
        }
    }
    
    /// <summary>
    /// Calls a global Lua function by name with args and returns its results. An empty array comes
    /// back when pv.env is null or no function of that name exists; pv itself must be set.
    /// </summary>
    public object[] Call(string function, params object[] args)
    {
        object[] res = new object[0];
		if (pv.env == null) return res;
        // A global of that name that is not a function also gives an empty result.
        LuaFunction func = pv.env[function] as LuaFunction;
        if (func == null) return res;
        if (args != null)
        { 
            res =   func.Call(args);
		   }
           else
           {
               res = func.Call();
        }
        return res;
    }
    /// <summary>
    /// Passing null binds to the params array itself, so Call takes the no-argument branch.
    /// </summary>
    public object[] Call(string function)
    {
        return Call(function, null);
    }

    public float DeltaTime()
    {
        return Time.deltaTime;
    }
    public void Delay(float seconds)
    {

    }


    /// <summary>
    /// Coroutine that only waits; it delays a caller only when that caller yields on it.
    /// </summary>
    public IEnumerator DelayT(float seconds)
    {
		yield return new WaitForSeconds (seconds);
	}
    /// <summary>
    /// Runs once when the component loads. When an OnAwake event exists, CallEvent loads pv through
    /// Conditions on the way to running it.
    /// </summary>
    private void Awake()
    {
        if (TextObject != null)
        {
            TextObject.SetActive(false);
        }
       
        CallEvent("OnAwake");
    }
    /// <summary>
    /// Places worn items. Each slot that has an item and a transform but has not been placed yet
    /// (b_value false) is handled and then marked placed. UseItem calls this after changing
    /// selections. SetOnInItemEquipment and SetOffInItemEquipment clear b_value so the slot is
    /// processed again.
    /// </summary>
    protected void UpdateEquioment()
    {
        if (EquipmentSlots != null)
        {
            for (int s = 0; s < EquipmentSlots.Count; s++)
            {
                if ((EquipmentSlots[s].b_value == false) && (EquipmentSlots[s].o_value != null) && (EquipmentSlots[s].go_value != null))
                {
                   
                    // When the item's own EquipmentSlot matches the slot, the item itself is
                    // parented to the slot transform. It is shown only if showOnModel is true and
                    // last_bool is false.
                    if ((EquipmentSlots[s].varname != string.Empty) && (EquipmentSlots[s].o_value.EquipmentSlot == EquipmentSlots[s].varname))
                    {
                        Transform bone = EquipmentSlots[s].go_value.transform;
                        WelnerixEvent prefab = EquipmentSlots[s].o_value;

                        Transform t1 = prefab.gameObject.transform;
                        // Setting parent keeps the world pose, so local position and rotation are
                        // zeroed afterwards to snap the item onto the slot.
                        t1.parent = bone;
                        t1.localPosition = Vector3.zero;
                        t1.localRotation = Quaternion.identity;
                        if (EquipmentSlots[s].o_value.showOnModel)
                        {
                            prefab.gameObject.SetActive(!EquipmentSlots[s].last_bool);
                        }
                        else
                        {
                            prefab.gameObject.SetActive(false);
                        }
                        // For the player, the WelnerixInventory on WelnerixCommon.Instance assigns
                        // the item to a UI slot. That number goes into last_int of every Items
                        // entry holding the item.
                        if ((EquipmentSlots[s].last_bool == false) && (gameObject.tag == "Player"))
                        {
                            int slot_item = WelnerixCommon.Instance.GetComponent<WelnerixInventory>().SetItemInSlotEq(EquipmentSlots[s].varname, EquipmentSlots[s].o_value);
                            
                            for(int inx=0; inx < Items.Count; inx++)
                            {
                                if (Items[inx].o_value == EquipmentSlots[s].o_value)
                                {
                                    Items[inx].last_int = slot_item;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Otherwise each of the item's ItemComponents whose own slot matches is
                        // attached instead. When the slot transform has no child that is that
                        // component and pv.IsPrefab reports it as a prefab, an instance is created
                        // at the slot. The instance remembers the prefab in myprefab and replaces
                        // the prefab reference in ItemComponents, so later passes find the
                        // instance.
                        for (int b = 0; b < EquipmentSlots[s].o_value.ItemComponents.Count; b++)
                        {
                            if (EquipmentSlots[s].o_value.ItemComponents[b].o_value.EquipmentSlot == EquipmentSlots[s].varname)
                            {
                                Transform bone = EquipmentSlots[s].go_value.transform;
                                WelnerixEvent prefab = EquipmentSlots[s].o_value.ItemComponents[b].o_value;
                                bool isbyl = false;
                                foreach (Transform child in bone.transform)
                                {
                                    if (child.gameObject == EquipmentSlots[s].o_value.ItemComponents[b].o_value.gameObject)
                                    {
                                        isbyl = true;
                                    }
                                }
                                if ((isbyl == false) && (pv.IsPrefab(EquipmentSlots[s].o_value.ItemComponents[b].o_value.gameObject)))
                                {
                                    // Created at the slot's position and rotation; the zeroing
                                    // below then sets its local pose exactly.
                                    prefab = Instantiate(EquipmentSlots[s].o_value.ItemComponents[b].o_value, bone.position, bone.rotation);
                                    prefab.myprefab = EquipmentSlots[s].o_value.ItemComponents[b].o_value.gameObject;
                                    EquipmentSlots[s].o_value.ItemComponents[b].o_value = prefab;
                                }

                                Transform t1 = prefab.gameObject.transform;
                                t1.parent = bone;
                                t1.localPosition = Vector3.zero;
                                t1.localRotation = Quaternion.identity;
                                if (EquipmentSlots[s].o_value.ItemComponents[b].o_value.showOnModel)
                                {
                                    prefab.gameObject.SetActive(!EquipmentSlots[s].last_bool);
                                }
                                else
                                {
                                    prefab.gameObject.SetActive(false);
                                }
                            }
                        }
                    }

                    // Set even when no component matched, so the slot is not tried again until it
                    // is reset.
                    EquipmentSlots[s].b_value = true;
                }
            }
        }
       


    }
   
    /// <summary>
    /// Fires OnHit. addinst runs ahead of the OnHit script, or alone when there is none; this is
    /// how CheckRaycastHit delivers a skill's OnSkillHitObject instructions.
    /// </summary>
    public void OnHit(string addinst = "")
    {
        
        CallEvent("OnHit",addinst);
    }

    /// <summary>
    /// Registers this object with pv as clicked, then rebuilds the object menu.
    /// </summary>
    public void ShowMenu()
    {
        pv.AddClicked(gameObject, 0);
        pv.wasclick = false;
        CheckActions();
    }
    /// <summary>
    /// Rebuilds the object menu from Menu. All buttons under pv.MenuForObject are hidden first.
    /// Each entry n whose conditions pass then shows the button at child position n, with its
    /// picture and a click handler for that position. Entry n keeps position n even when earlier
    /// entries fail: with entry 1 failing, buttons 0 and 2 show and button 1 stays hidden.
    /// </summary>
    private void CheckActions()
    {
        if ((pv.MenuForObject != null)&&(CenterMenu==false))
        {

            int x = 0;
            foreach (Transform child in pv.MenuForObject.gameObject.transform)
            {
                child.gameObject.SetActive(false);
                x++;

            }

            int butpos = 0;
            for (int a = 0; a < Menu.Count; a++)
             {
                if (Conditions(Menu[a].ViewConditions))
                {
                    // An entry whose index exceeds the button count is logged and gets no button.
                    if (butpos>x)
                    {
                        Debug.Log("Not enough menu buttons");
                        butpos++;
                        continue;
                    }
                    int AllPos = 0;
                    foreach (Transform child in pv.MenuForObject.gameObject.transform)
                    {
                        if (AllPos == butpos)
                        {
                            pv.MenuForObject.SetActive(true);
                            child.gameObject.SetActive(true);
                                
                            step2but [AllPos] = a;
                            child.GetComponent<Image>().sprite = Menu[a].Picture;
                            // Old listeners are removed so a reused button triggers only the entry
                            // it now shows.
                            child.GetComponent<Button>().onClick.RemoveAllListeners();
                            if (AllPos == 0)
                            {
                                child.GetComponent<Button>().onClick.AddListener(() => { ButtonNr(0);});
                            }
                            if (AllPos == 1)
                            {
                                child.GetComponent<Button>().onClick.AddListener(() => { ButtonNr(1);});
                            }
                            if (AllPos == 2)
                            {
                                child.GetComponent<Button>().onClick.AddListener(() => { ButtonNr(2);});
                            }
                            if (AllPos == 3)
                            {
                                    child.GetComponent<Button>().onClick.AddListener(() => {ButtonNr(3);});
                            }
                                if (AllPos == 4)
                                {
                                    child.GetComponent<Button>().onClick.AddListener(() => { ButtonNr(4); });
                                }
                                if (AllPos == 5)
                                {
                                    child.GetComponent<Button>().onClick.AddListener(() => {ButtonNr(5);});
                                }
                                if (AllPos == 6)
                                {
                                    child.GetComponent<Button>().onClick.AddListener(() => {ButtonNr(6);});
                                }
                                if (AllPos == 7)
                                {
                                    child.GetComponent<Button>().onClick.AddListener(() => {ButtonNr(7);});
                                }
                                if (AllPos == 8)
                                {
                                    child.GetComponent<Button>().onClick.AddListener(() => { ButtonNr(8); });
                                }
                                if (AllPos == 9)
                                {
                                    child.GetComponent<Button>().onClick.AddListener(() => { ButtonNr(9);});
                                }





                            break;
                        }
                        AllPos++;
                    }
                }
                butpos++;
            }
        }
    }
    /// <summary>
    /// step is a button position, which step2but turns into the Menu index recorded by
    /// CheckActions. The menu is hidden and the entry's Instructions run without its conditions
    /// being checked again.
    /// </summary>
    public void ButtonNr(int step)
    {
        step = step2but[step];
        pv.MenuForObject.gameObject.SetActive(false);
        
        StartCoroutine(DoStringC(Menu[step].Instructions));
    }
    
    /// <summary>
    /// Handles a click on this object according to pv.clicktype: 1 fires OnClick, 2 OnDoubleClick
    /// and 100 OnLongClick, while any other value fires nothing. The menu is rebuilt afterwards in
    /// every case.
    /// </summary>
    private void OnClick(Transform t)
    {
        pv.AddClicked( gameObject, 0);
        if (pv.clicktype == 1)
        {
            CallEvent("OnClick");
        }else
            if (pv.clicktype == 2)
        {
            CallEvent("OnDoubleClick");
        }else 
            if (pv.clicktype == 100)
        {
            CallEvent("OnLongClick");
        }
        
        pv.wasclick = false;
        CheckActions();
    }
    /// <summary>
    /// ////////////////////// Welnerix Functions
    /// </summary>
    public void Dialog(string d)
    {
        // Sets pv.text to the tag [dialog: d ] and plays it through Dialog_C.
        pv.text = "[dialog:"+d+"]";
        StartCoroutine(Dialog_C(pv));
    }
    /// <summary>
    /// Plays d as text of this object. pv.text becomes ShortcutInDialogs in brackets followed by d,
    /// after pv.autocamera is set to 0, BackgroundClip is cleared and mute is set false.
    /// </summary>
    public void PlayText(string d)
    {
        pv.lastshortcut = ShortcutInDialogs;

        pv.autocamera = 0;
        pv.BackgroundClip = null;
        pv.mute = false;
        pv.text = '[' + ShortcutInDialogs + ']'+ d;
        StartCoroutine(Dialog_C(pv));
    }
    /// <summary>
    /// Calls Play on the given WelnerixCommon at once, then yields a single frame.
    /// </summary>
    public IEnumerator Dialog_C(WelnerixCommon dobj)
    {
        dobj.Play();
        yield return null;
    }
    /// <summary>
    /// Sets actioninprogres and starts polling for contact with obj.
    /// </summary>
    public void PickUp(WelnerixObjCommon obj)
    {
        actioninprogres = 1;
        StartCoroutine(PickUp_C(obj));
    }
    /// <summary>
    /// Checks every second until an object with obj's name is in TriggerObjects. Then this object
    /// becomes Owner of obj, obj goes through ItemsAdd and is deactivated, the contact is removed,
    /// and actioninprogres is cleared. There is no timeout; it ends on success or when this
    /// object's coroutines stop.
    /// </summary>
    public IEnumerator PickUp_C(WelnerixObjCommon obj)
    {
        int bylo = 0;
        while (bylo == 0)
        {
            int i = 0;
            while (i < TriggerObjects.Count)
            {
                if ((TriggerObjects[i] != null) && (TriggerObjects[i].gameObject != null) && (TriggerObjects[i].gameObject.name == obj.gameObject.name))
                {
                    actioninprogres = 0;
                    int was = 0;
                    // Every existing Owner entry is overwritten; a new one is added only when obj
                    // has none.
                    for (int i1 = 0; i1<obj.InternalValues.Count; i1++)
                    {
                        if (obj.InternalValues[i1].varname == "Owner")
                        {
                            obj.InternalValues[i1].type = (int)VariableTypeEvent.WelnerixEvent;
                            obj.InternalValues[i1].o_value = (WelnerixEvent)this;
                            was = 1;
                        }
                    }
                    if (was==0)
                    { 
                        EvNode addowner = new EvNode();
                        addowner.type = (int)VariableTypeEvent.WelnerixEvent;
                        addowner.varname = "Owner";
                        addowner.o_value = (WelnerixEvent)this;
                        obj.InternalValues.Add(addowner);
                    }
                    ItemsAdd(obj);
                    
                    obj.gameObject.SetActive(false);
                    bylo = 1;
                    TriggerObjects.RemoveAt(i);
                    break;
                }
                i++;
            }
            if (bylo == 0) yield return new WaitForSeconds(1);
        }
    }
	/// <summary>
	/// Moves obj's resources and the object itself into this object's stores, according to
	/// obj.supply_type.
	/// </summary>
	public void ItemsAdd(WelnerixObjCommon obj)
	{
		
		if ((obj.supply_type == 1)||(obj.supply_type == 2))
		{
			if (obj.Supplies.Count > 0)
			{
				// Each of obj's entries with a positive quantity and a symbol already held is
				// added to the held entry and removed from obj, and b = -1 restarts the scan. Any
				// other entry, including one of zero or negative quantity, is moved over whole.
				// Example: holding gold 5 and taking gold 3 and gem 1 leaves gold 8, a gem entry,
				// and an empty obj.Supplies.
				for (int b = 0; b < obj.Supplies.Count; b++)
				{
					bool done = false;
					for (int a=0; a < Supplies.Count; a++)
					{
						if ((Supplies[a].symbol == obj.Supplies[b].symbol)&&(obj.Supplies[b].quantity>0))
						{
							Supplies[a].quantity += obj.Supplies[b].quantity;
							done = true;
							obj.Supplies.RemoveAt(b);
							b =-1;
							break;
						}

					}
					if (done == false)
					{
						// An entry without a match moves over from obj, so the two never share
						// that WelnerixIngredient.
						Supplies.Add(obj.Supplies[b]);
						obj.Supplies.RemoveAt(b);
						b--;
					}
				}
			}
		}
		if ((obj.supply_type == 0)||(obj.supply_type == 2))
		{
			AddItem(obj);
		}
	}
	
    /// <summary>
    /// Checks every second until an object with obj's name is in TriggerObjects, then clears
    /// actioninprogres. Null entries and a null obj are skipped rather than dereferenced.
    /// </summary>
    public IEnumerator GoTo_C(WelnerixObjCommon obj)
    {

        int bylo = 0;
        while (bylo == 0)
        {
            int i = 0;
            while (i < TriggerObjects.Count)
            {
                if ((TriggerObjects[i] != null) && (TriggerObjects[i].gameObject != null) && (TriggerObjects[i].gameObject.name != null) && (obj != null) && (obj.gameObject != null) && (obj.gameObject.name != null) && (TriggerObjects[i].gameObject.name == obj.gameObject.name))
                {
                    actioninprogres = 0;
                    bylo = 1;
                }
                i++;
            }
            if (bylo == 0) yield return new WaitForSeconds(1);
        }
    }
    /// <summary>
    /// The most recently added item, or null for an empty inventory.
    /// </summary>
    public WelnerixObjCommon GetLastItem()
    {
        if ((Items != null) && (Items.Count > 0))
        {
            
            return Items[Items.Count - 1].o_value;
        }
        return null;
    }
    public string GetLastItemName()
    {
        if ((Items != null) && (Items.Count > 0))
        {
            return Items[Items.Count - 1].o_value.name;
        }
        return string.Empty;
    }
    /// <summary>
    /// Matches the name, or the name with "(Clone)", the suffix Unity gives instantiated objects;
    /// the first match wins.
    /// </summary>
    public WelnerixObjCommon GetItem(string name)
    {
        if ((Items != null) && (Items.Count > 0))
        {
            for (int a = 0; a < Items.Count; a++)
            {
                if ((Items[a].o_value.name == name) || (Items[a].o_value.name == name + "(Clone)"))
                {
                    return Items[a].o_value;
                }
            }
            
        }
        return null;
    }
    /// <summary>
    /// obj must carry a WelnerixEvent.
    /// </summary>
    public void TakeItem(GameObject obj)
    {
        TakeItem(obj.GetComponent<WelnerixEvent>());
    }
    /// <summary>
    /// Does what the end of PickUp_C does, without waiting for contact. This object becomes Owner
    /// of obj, obj goes through ItemsAdd and is deactivated; TriggerObjects is not changed.
    /// </summary>
    public void TakeItem(WelnerixObjCommon obj)
    {
        int was = 0;
        for (int i1 = 0; i1 < obj.InternalValues.Count; i1++)
        {
            if (obj.InternalValues[i1].varname == "Owner")
            {
                obj.InternalValues[i1].type = (int)VariableTypeEvent.WelnerixEvent;
                obj.InternalValues[i1].o_value = (WelnerixEvent)this;
                was = 1;
            }
        }
        if (was == 0)
        {
            EvNode addowner = new EvNode();
            addowner.type = (int)VariableTypeEvent.WelnerixEvent;
            addowner.varname = "Owner";
            addowner.o_value = (WelnerixEvent)this;
            obj.InternalValues.Add(addowner);
        }
        ItemsAdd(obj);
        obj.gameObject.SetActive(false); 
        

    }
    /// <summary>
    /// Counts inventory entries whose item name is item_name, or item_name with "(Clone)".
    /// </summary>
    public int CountItem(string item_name)
    {
        int res = 0;
        for (int a = 0; a < Items.Count; a++)
        {
            if ((Items[a].o_value.name == item_name)|| (Items[a].o_value.name == item_name+"(Clone)"))
            {
                res++;
            }
        }
        return res;
    }
    // Определяет сколько можно купить единиц товара
    public int CheckToBuy(WelnerixObjCommon ItemForBuy)
    {

        // For each Price entry, the affordable count is the held quantity divided by the price,
        // truncated. A price of zero or less allows 1000, and a resource not held gives -1. Any
        // count of 0 or less returns 0 at once; otherwise the smallest count is returned, and an
        // empty Price gives 0. Example: a price of 2 gold and 3 wood, with 7 gold and 5 wood held,
        // gives 3 and 1, so 1.
        int min_arr=0;
        foreach(WelnerixIngredient ai in ItemForBuy.Price)
        {
            int max_arr=-1;
            if (ai.quantity > 0)
            {
                foreach (WelnerixIngredient ai2 in Supplies)
                {
                    if (ai2.symbol == ai.symbol)
                    {
                        max_arr = (int)(ai2.quantity / ai.quantity);
                        
                    }
                }
            }
            else
            {
                max_arr = 1000;
            }
            if (max_arr <= 0)
            {
                min_arr = 0;
                return min_arr;

            }
            if (min_arr <= 0)
            {
                min_arr = max_arr;
            }
            if (max_arr < min_arr)
            {
                min_arr = max_arr;
            }
        }

        return min_arr;
    }
    public bool CheckItemInPocket(string item_name)
    {
        for (int a = 0; a < Items.Count; a++)
        {
            if ((Items[a].o_value.name == item_name) || (Items[a].o_value.name == item_name + "(Clone)"))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Compares exact names, so an item with the same name counts, while one whose name differs
    /// only by "(Clone)" does not.
    /// </summary>
    public bool CheckItemInPocket(WelnerixEvent item_name)
    {
        for (int a = 0; a < Items.Count; a++)
        {
            if ((Items[a].o_value.name == item_name.name))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Appends an inventory entry for item without setting Owner; ItemsAdd is reached from the take
    /// methods, which set Owner themselves.
    /// </summary>
    public void AddItem(WelnerixObjCommon item)
    {
        EvNode sh = new EvNode();
        sh.o_value = (WelnerixEvent)item;
        Items.Add(sh);
       
    }
    /// <summary>
    /// Removes the first entry whose item has exactly this name and leaves the item's Owner entry
    /// in place; the string form below also drops Owner.
    /// </summary>
    public bool RemoveItem(WelnerixObjCommon item_name)
    {
        for (int a = 0; a < Items.Count; a++)
        {
            if ((Items[a].o_value.name == item_name.name))
            {
                Items.RemoveAt(a);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Matches the plain or "(Clone)" name, removes the item's Owner entry, and removes the first
    /// matching inventory entry.
    /// </summary>
    public bool RemoveItem(string item_name)
    {
        for (int a = 0; a < Items.Count; a++)
        {
            if ((Items[a].o_value.name == item_name)|| (Items[a].o_value.name == item_name + "(Clone)"))
            {
                Items[a].o_value.RemoveInternalValues("Owner");
                Items.RemoveAt(a);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Destroys the item's GameObject, which Unity does at the end of the frame, and removes its
    /// first exact-name entry.
    /// </summary>
    public bool DestroyItem(WelnerixObjCommon item_name)
    {
        for (int a = 0; a < Items.Count; a++)
        {
            if ((Items[a].o_value.name == item_name.name))
            {
                Object.Destroy(Items[a].o_value.gameObject, 0);
                Items.RemoveAt(a);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The string form also removes the item's Owner entry first.
    /// </summary>
    public bool DestroyItem(string item_name)
    {
        for (int a = 0; a < Items.Count; a++)
        {
            if ((Items[a].o_value.name == item_name)|| (Items[a].o_value.name == item_name + "(Clone)"))
            {
                Items[a].o_value.RemoveInternalValues("Owner");
                Object.Destroy(Items[a].o_value.gameObject, 0);
                Items.RemoveAt(a);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Moves toward obj by sending SetTarget to a component on this GameObject, which must handle
    /// it, since SendMessage requires a receiver by default. If obj is already in contact,
    /// actioninprogres is cleared; otherwise it is set and GoTo_C polls for contact.
    /// </summary>
    public void GoTo(WelnerixObjCommon obj)
    {
        closeMeters = 1.5f;
        SendMessage("SetTarget", obj.gameObject.transform);
        int inTrigger = 0;
        for (int a = 0; a < TriggerObjects.Count; a++)
        {
            if ((TriggerObjects[a] != null) && (TriggerObjects[a].gameObject != null) && (TriggerObjects[a].gameObject.name == obj.gameObject.name))
            {
                
                actioninprogres = 0;
                inTrigger = 1;
            }

        }
        if (inTrigger == 0)
        {
            actioninprogres = 1;
            StartCoroutine(GoTo_C(obj));
        }
    }
    /// <summary>
    /// Sets the distance and sends SetTarget as GoTo does, without tracking contact.
    /// </summary>
    public void CloseTo(WelnerixObjCommon obj, float meters)
    {
        closeMeters = meters;
        SendMessage("SetTarget", obj.gameObject.transform);
    }
    #region Animation Methods
    /// <summary>
    /// Each animation helper looks up the Animator on this GameObject and does nothing when there
    /// is none. The getters then return 0 or false, and the setters still return 1.
    /// </summary>
    public void AnimatorEnable(bool v)
    {
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            anim.enabled = v;
        }
    }
    public int AnimSetFloat(string vart, float val)
    {
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            anim.SetFloat(vart, val);
        }

        return 1;
    }
    public float AnimGetFloat(string vart)
    {
        float res = 0;
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            res=anim.GetFloat(vart);
        }

        return res;
    }
    public int AnimSetBool(string vart, bool val)
    {
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            anim.SetBool(vart, val);
        }

        return 1;
    }
    public bool AnimGetBool(string vart)
    {
        bool res=false;
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
             res=anim.GetBool(vart);
        }
      
        return res;
    }
    public int AnimSetTrigger(string vart)
    {
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            anim.SetTrigger(vart);
        }

        return 1;
    }
    public int AnimSetInteger(string vart, int val)
    {
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            anim.SetInteger(vart, val);
        }

        return 1;
    }
    public int AnimGetInteger(string vart)
    {
        int res = 0;
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            res= anim.GetInteger(vart);
        }

        return res;
    }
    /// <summary>
    /// Sets the integer, then PlayOneAnimInteger restores the previous value after 0.3 s.
    /// </summary>
    public int AnimSetIntegerOnce(string vart, int val)
    {
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            int oldparam = anim.GetInteger(vart);
            anim.SetInteger(vart, val);
            StartCoroutine(PlayOneAnimInteger(this.gameObject, vart, oldparam));
        }
        return 1;
    }
     
    /// <summary>
    /// The value restored after 0.3 s is the opposite of val, not the parameter's previous value.
    /// </summary>
    public int AnimSetBoolOnce(string vart, bool val)
    {
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            
            bool oldparam = !val; 
            anim.SetBool(vart, val);
            StartCoroutine(PlayOneAnimBool(this.gameObject, vart, oldparam));
        }
        return 1;
    }
    /// <summary>
    /// Restores the previous float after 0.3 s, as the integer version does.
    /// </summary>
    public int AnimSetFloatOnce(string vart, float val)
    {
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
            float oldparam = anim.GetFloat(vart);
            anim.SetFloat(vart, val );
            StartCoroutine(PlayOneAnimFloat(this.gameObject, vart, oldparam));
        }
        return 1;
    }
    
   
    /// <summary>
    /// Sets an Animator parameter from text. "true" and "false" set a bool. Text containing a
    /// period is parsed as a decimal in the current culture and set as a float. Anything else is
    /// parsed as an Int32 and set as an integer, so non-numeric text throws a FormatException.
    /// Example: "2" sets integer 2.
    /// </summary>
    public void Anim (string vart,string parametry)
    {
		Animator anim = this.gameObject.GetComponent<Animator>();
        if (anim != null)
        {
			if (parametry == "true")
			{
				anim.SetBool(vart,true);
			}else
				if (parametry == "false")
			{
				anim.SetBool(vart,false);
			}else
				if (parametry.Contains(".")==true)
			{
				anim.SetFloat(vart,((float)System.Convert.ToDecimal(parametry)));
			}else
			{
				anim.SetInteger(vart,System.Convert.ToInt32(parametry));
			}
		}
	}
	#endregion
		
	AudioSource audioSource;
	/// <summary>
	/// Plays a clip on this object's AudioSource, adding one when absent. An empty source replays
	/// the clip already assigned.
	/// </summary>
	public void PlayAudio(string source)
	{
        audioSource = this.gameObject.GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = this.gameObject.AddComponent<AudioSource>();
            
        }


        if (source != string.Empty)
        {
            // Resources.Load takes a path under a Resources folder without extension and gives
            // null when no asset has that path.
            audioSource.clip = (AudioClip)Resources.Load(source);
        }
			audioSource.Play();
		
	}

    /// <summary>
    /// Disables triggers, navigation and the capsule collider, and retags the object
    /// TriggerWelnerix so trigger handlers stop treating it as a person.
    /// </summary>
    public void Death()
    {
        TriggerOff();
        if (this.gameObject.GetComponent<NavMeshAgent>() != null)
        {
            this.gameObject.GetComponent<NavMeshAgent>().enabled = false;
        }
        if (this.gameObject.GetComponent<CapsuleCollider>() != null)
        {
            this.gameObject.GetComponent<CapsuleCollider>().enabled = false;
        }
        this.gameObject.tag = "TriggerWelnerix";


    }
    public void CollideOn()
    {
        CollideOnOff(true);
    }
    public void CollideOff()
    {
        CollideOnOff(false);
    }
    /// <summary>
    /// Enables or disables the non-trigger Box, Sphere, Mesh and Capsule colliders on this object
    /// and its direct children. GetComponent reaches only the first collider of each type on an
    /// object, and deeper descendants are left alone.
    /// </summary>
    public void CollideOnOff(bool val)
    {
        if ((this.gameObject.GetComponent<BoxCollider>() != null)&&(this.gameObject.GetComponent<BoxCollider>().isTrigger==false))
        {
            this.gameObject.GetComponent<BoxCollider>().enabled=val;
        }

        if ((this.gameObject.GetComponent<SphereCollider>() != null) && (this.gameObject.GetComponent<SphereCollider>().isTrigger == false))
        {
            this.gameObject.GetComponent<SphereCollider>().enabled = val;
        }

        if ((this.gameObject.GetComponent<MeshCollider>() != null) && (this.gameObject.GetComponent<MeshCollider>().isTrigger == false))
        {
            this.gameObject.GetComponent<MeshCollider>().enabled = val;
        }

        if ((this.gameObject.GetComponent<CapsuleCollider>() != null) && (this.gameObject.GetComponent<CapsuleCollider>().isTrigger == false))
        {
            this.gameObject.GetComponent<CapsuleCollider>().enabled = val;
        }
        foreach (Transform child in transform)
        {
            if ((child.gameObject.GetComponent<BoxCollider>() != null) && (child.gameObject.GetComponent<BoxCollider>().isTrigger == false))
            {
                child.gameObject.GetComponent<BoxCollider>().enabled = val;
            }

            if ((child.gameObject.GetComponent<SphereCollider>() != null) && (child.gameObject.GetComponent<SphereCollider>().isTrigger == false))
            {
                child.gameObject.GetComponent<SphereCollider>().enabled = val;
            }

            if ((child.gameObject.GetComponent<MeshCollider>() != null) && (child.gameObject.GetComponent<MeshCollider>().isTrigger == false))
            {
                child.gameObject.GetComponent<MeshCollider>().enabled = val;
            }

            if ((child.gameObject.GetComponent<CapsuleCollider>() != null) && (child.gameObject.GetComponent<CapsuleCollider>().isTrigger == false))
            {
                child.gameObject.GetComponent<CapsuleCollider>().enabled = val;
            }
        }
    }
    public void TriggerOn()
    {
        TriggerOnOff(true);
    }
    public void TriggerOff()
    {
         TriggerOnOff(false);
    }
    /// <summary>
    /// Does the same for trigger colliders, limited to Box, Sphere and Mesh, so a trigger
    /// CapsuleCollider is not changed. Death disables the capsule collider separately.
    /// </summary>
    public void TriggerOnOff(bool val)
    {
        if ((this.gameObject.GetComponent<BoxCollider>() != null) && (this.gameObject.GetComponent<BoxCollider>().isTrigger == true))
        {
            this.gameObject.GetComponent<BoxCollider>().enabled = val;
        }

        if ((this.gameObject.GetComponent<SphereCollider>() != null) && (this.gameObject.GetComponent<SphereCollider>().isTrigger == true))
        {
            this.gameObject.GetComponent<SphereCollider>().enabled = val;
        }

        if ((this.gameObject.GetComponent<MeshCollider>() != null) && (this.gameObject.GetComponent<MeshCollider>().isTrigger == true))
        {
            this.gameObject.GetComponent<MeshCollider>().enabled = val;
        }
        foreach (Transform child in transform)
        {
            if ((child.gameObject.GetComponent<BoxCollider>() != null) && (child.gameObject.GetComponent<BoxCollider>().isTrigger == true))
            {
                child.gameObject.GetComponent<BoxCollider>().enabled = val;
            }

            if ((child.gameObject.GetComponent<SphereCollider>() != null) && (child.gameObject.GetComponent<SphereCollider>().isTrigger == true))
            {
                child.gameObject.GetComponent<SphereCollider>().enabled = val;
            }

            if ((child.gameObject.GetComponent<MeshCollider>() != null) && (child.gameObject.GetComponent<MeshCollider>().isTrigger == true))
            {
                child.gameObject.GetComponent<MeshCollider>().enabled = val;
            }
        }
    }
    /// <summary>
    /// Template methods
    /// </summary>
    public void SetTValueAsString(string template_symbol, string class_symbol, string varname, string value)
    {
        // Template setters go to the first template with template_symbol, then its first class
        // with class_symbol, then the first value named varname. They write only the value field,
        // not the type tag. If any level is absent, nothing changes and nothing is created, and
        // later templates with the same symbol are not searched.
        for(int a=0; a < classTemplates.Count; a++)
        {
            if(classTemplates[a].template_symbol == template_symbol)
            {
                for(int b=0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].s_value = value;
                                return;
                            } 
                        }
                        return;
                    }
                }
                return;
            }
        }
    }
    public void SetClassValueAsString(string class_symbol, string varname, string value)
    {
        // Class setters search every template for the class symbol and stop at the first value
        // named varname. A class in an earlier template without that value does not stop the
        // search.
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].s_value = value;
                                return;
                            }
                        }
                        
                    }
                }
               
            
        }
    }
    public void SetTValueAsWelnerixEvent(string template_symbol, string class_symbol, string varname, WelnerixEvent value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].o_value = value;
                                return;
                            }
                        }
                        return;
                    }
                }
                return;
            }
        }
    }
    public void SetClassValueAsObject(string class_symbol, string varname,WelnerixEvent value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].o_value = value;
                                return;
                            }
                        }
                        
                    }
                }
            
        }
    }

    /// <summary>
    /// Uses break instead of return, with the same effect, since nothing follows the loops.
    /// </summary>
    public void SetTValueAsFloat(string template_symbol, string class_symbol, string varname, float value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].f_value = value;
                                break;
                            }
                        }
                        break;
                    }
                }
                break;
            }
        }
    }
    public void SetClassValueAsFloat(string class_symbol, string varname, float value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].f_value = value;
                                return;
                            }
                        }
                    }
                }
            
        }
    }
    public float ChangeTValueAsFloat(string template_symbol, string class_symbol, string varname, float value)
    {
        // Adds value to the stored float and returns the new total. 0 is returned when the path is
        // not found, the same as a real total of 0. Example: 10 with value -3 stores and returns
        // 7.
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].f_value = classTemplates[a].values[b].LocalValues[c].f_value + value;
                                
                            }
                        }
                        return 0;
                    }
                }
                return 0;
            }
        }
        return 0;
    }
    public float ChangeClassValueAsFloat(string class_symbol, string varname, float value)
    {
        // Adds value as ChangeTValueAsFloat does, but across all templates. It then runs the
        // class's event named OnChange_ plus varname, such as OnChange_hp, through CallEvent with
        // an empty name, so the instructions run alone without a condition check. Only the first
        // such event runs.
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                float retval=classTemplates[a].values[b].LocalValues[c].f_value = classTemplates[a].values[b].LocalValues[c].f_value + value;
                                for(int ze = 0; ze < classTemplates[a].values[b].Events.Count; ze++)
                                {
                                    if (classTemplates[a].values[b].Events[ze].Name == ("OnChange_"+ varname))
                                    {
                                        CallEvent(string.Empty, classTemplates[a].values[b].Events[ze].Instructions);
                                        break;
                                    }
                                }
                                return retval;
                                
                            }
                        }
                         
                    }
                }
           
        }
        return 0;
    }
    public void SetTValueAsGameObject(string template_symbol, string class_symbol, string varname, GameObject value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].go_value = value;
                                return;
                            }
                        }
                        return;
                    }
                }
                return;
            }
        }
    }
    public void SetClassValueAsGameObject(string class_symbol, string varname, GameObject value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].go_value = value;
                                return;
                            }
                        }
                        
                    }
                }
            
        }
    }
    public void SetTValueAsVector3(string template_symbol, string class_symbol, string varname, Vector3 value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].v3_value = value;
                                return;
                            }
                        }
                        return;
                    }
                }
                return;
            }
        }
    }
    public void SetClassValueAsVector3(string class_symbol, string varname, Vector3 value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].v3_value = value;
                                return;
                            }
                        }
                        
                    }
                }
            
        }
    }
    public void SetTValueAsVector2(string template_symbol, string class_symbol, string varname, Vector2 value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].v2_value = value;
                                return;
                            }
                        }
                        return;
                    }
                }
                return;
            }
        }
    }
    public void SetClassValueAsVector2(string class_symbol, string varname, Vector2 value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].v2_value = value;
                                return;
                            }
                        }
                        
                    }
                }
            
        }
    }
    public void SetTValueAsBool(string template_symbol, string class_symbol, string varname, bool value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].b_value = value;
                                return;
                            }
                        }
                        return;
                    }
                }
                return;
            }
        }
    }
    public void SetClassValueAsBool(string class_symbol, string varname, bool value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].b_value = value;
                                return;
                            }
                        }
                        
                    }
                }
            
        }
    }
    public void SetTValueAsAudioClip(string template_symbol, string class_symbol, string varname, AudioClip value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].audio_value = value;
                                return;
                            }
                        }
                        return;
                    }
                }
                return;
            }
        }
    }
    public void SetClassValueAsAudioClip(string class_symbol, string varname, AudioClip value)
    {
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                classTemplates[a].values[b].LocalValues[c].audio_value = value;
                                return;
                            }
                        }
                        
                    }
                }
            
        }
    }
    /// <summary>
    /// Getters follow the same paths as the setters and return the value field whatever the type
    /// tag says. They give null, 0, false or a zero vector when nothing matches.
    /// </summary>
    public string GetTValueAsString(string template_symbol, string class_symbol, string varname)
    {
        string Ret = null;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].s_value;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    public string GetClassValueAsString( string class_symbol, string varname)
    {
        string Ret = null;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].s_value;
                            }
                        }
                       
                    }
                }
             
        }
        
        return Ret;
    }
    public WelnerixEvent GetTValueAsObject(string template_symbol, string class_symbol, string varname)
    {
        WelnerixEvent Ret = null;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].o_value;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    /// <summary>
    /// True only when the template, the class and the value all exist under the first template with
    /// that symbol.
    /// </summary>
    public bool ExistTValue(string template_symbol, string class_symbol, string varname)
    {
        bool Ret = false;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return true;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    /// <summary>
    /// True when any template has a class with this symbol; GetAttitudeToObject uses it for class
    /// attitudes.
    /// </summary>
    public bool ExistClass( string class_symbol)
    {
        bool Ret = false;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        return true;
                    }
                }
                
             
        }
        return Ret;
    }
    public bool ExistClassAttribute(string class_symbol, string varname)
    {
        bool Ret = false;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return true;
                            }
                        }
                         
                    }
                }
             
        }
        return Ret;
    }
    public float GetTValueAsFloat(string template_symbol, string class_symbol, string varname)
    {
        float Ret = 0;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].f_value;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    public float GetClassValueAsFloat(string class_symbol, string varname)
    {
        float Ret = 0;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].f_value;
                            }
                        }
                         
                    }
                }
             
        }
        return Ret;
    }
    public GameObject GetTValueAsGameObject(string template_symbol, string class_symbol, string varname)
    {
        GameObject Ret = null;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].go_value;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    public GameObject GetClassValueAsGameObject( string class_symbol, string varname)
    {
        GameObject Ret = null;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].go_value;
                            }
                        }
                       
                    }
                }
            
        }
        return Ret;
    }
    public WelnerixEvent GetClassValueAsObject( string class_symbol, string varname)
    {
        WelnerixEvent Ret = null;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].o_value;
                            }
                        }
                       
                    }
                }
            
        }
        return Ret;
    }

    public Vector3 GetTValueAsVector3(string template_symbol, string class_symbol, string varname)
    {
        Vector3 Ret = Vector3.zero;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].v3_value;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    public Vector3 GetClassValueAsVector3(string class_symbol, string varname)
    {
        Vector3 Ret = Vector3.zero;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].v3_value;
                            }
                        }
                        
                    }
                }
             
        }
        return Ret;
    }
    public Vector2 GetTValueAsVector2(string template_symbol, string class_symbol, string varname)
    {
        Vector2 Ret = Vector2.zero;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].v2_value;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    public Vector2 GetClassValueAsVector2(string class_symbol, string varname)
    {
        Vector2 Ret = Vector2.zero;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].v2_value;
                            }
                        }
                        
                    }
                }
            
        }
        return Ret;
    }
    public bool GetTValueAsBool(string template_symbol, string class_symbol, string varname)
    {
        bool Ret = false;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].b_value;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    public bool GetClassValueAsBool(string class_symbol, string varname)
    {
        bool Ret = false;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            for (int b = 0; b < classTemplates[a].values.Count; b++)
            {
                if (classTemplates[a].values[b].class_symbol == class_symbol)
                {
                    for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                    {
                        if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                        {
                            return classTemplates[a].values[b].LocalValues[c].b_value;
                        }
                    }
                }
            }
        }
        return Ret;
    }
    public AudioClip GetTValueAsAudioClip(string template_symbol, string class_symbol, string varname)
    {
        AudioClip Ret = null;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            if (classTemplates[a].template_symbol == template_symbol)
            {
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].audio_value;
                            }
                        }
                        return Ret;
                    }
                }
                return Ret;
            }
        }
        return Ret;
    }
    public AudioClip GetClassValueAsAudioClip(string class_symbol, string varname)
    {
        AudioClip Ret = null;
        for (int a = 0; a < classTemplates.Count; a++)
        {
            
                for (int b = 0; b < classTemplates[a].values.Count; b++)
                {
                    if (classTemplates[a].values[b].class_symbol == class_symbol)
                    {
                        for (int c = 0; c < classTemplates[a].values[b].LocalValues.Count; c++)
                        {
                            if (classTemplates[a].values[b].LocalValues[c].varname == varname)
                            {
                                return classTemplates[a].values[b].LocalValues[c].audio_value;
                            }
                        }
                         
                    }
                }
             
        }
        return Ret;
    }

    /// <summary>
    /// Restores paramName on atemp's Animator after 0.3 s; atemp must still have an Animator by
    /// then.
    /// </summary>
    public IEnumerator PlayOneAnimInteger(GameObject atemp, string paramName, int oldval)
    {
        yield return new WaitForSeconds(0.3f);
        atemp.GetComponent<Animator>().SetInteger(paramName, oldval);
    }
     
    public IEnumerator PlayOneAnimBool(GameObject atemp, string paramName, bool oldval)
    {
        yield return new WaitForSeconds(0.3f);
        atemp.GetComponent<Animator>().SetBool(paramName, oldval);
    }
    public IEnumerator PlayOneAnimFloat(GameObject atemp, string paramName, float oldval)
    {
        yield return new WaitForSeconds(0.3f);
        atemp.GetComponent<Animator>().SetFloat(paramName, oldval);
    }
    /// <summary>
    /// Count down methods
    /// </summary>
    ///
    public void CountSkill(float time, int slotnr = -1)
    {
        // Plays the cool-down animation on the inventory UI slot holding this item. The slot
        // number is the last_int of this item's entry in the Owner's Items. With no entry, it is
        // slotnr, the slot of the character's own skill.
        WelnerixObjCommon pers = GetWelnerixInternalValues("Owner");
        if (pers)
        {
            foreach(EvNode oi in pers.Items)
            {
                // If the owner lists this item more than once, the last entry's slot wins.
                if (oi.o_value == this)
                {
                    slotnr = oi.last_int;
                }
            }
        }

        // GameObject.Find sees only active objects; slot 2 looks for "Slot2". If none is found,
        // nothing happens.
        GameObject gp = GameObject.Find("Slot" + slotnr);
        if (gp)
        { 
            foreach (Transform child in gp.transform)
            {
                if (child.gameObject.name == "ItemImage")
                { 
                    child.gameObject.SetActive (true);         
                    // Animator speed becomes 1 / time, so time 4 plays at a quarter of normal
                    // speed while DropInventory plays animbut for time.
                    child.gameObject.GetComponent<Animator>().speed=(1.0f/ time);

                    gp.GetComponent<Welnerix.DropInventory>().PlayOneShotUIC(child.gameObject, "animbut",time);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Runs the first skill in Skills with skill_symbol. OnSkill fires first. Then the skill's
    /// typed values are copied into InternalValues as Temporary, and the cool-down display starts
    /// for the player. StartSkillAfter and DestroySkillAfter are started for the skill's
    /// OnSkillStart and OnSkillEnd events. Without an OnSkillEnd event the skill is still ended,
    /// with no instructions.
    /// </summary>
    public void RunSkill(string skill_symbol)
    {
        for (int ni = 0; ni < Skills.Count; ni++)
        {
            if (Skills[ni].skill.skill_symbol == skill_symbol)
            {
                CallEvent("OnSkill");
                bool evendone = false;
                // These values are set after OnSkill's chunk has already run. The next chunk of
                // this object sees them, and its ClearInternalTmpValues then removes them. String
                // values are not copied.
                for (int nv = 0; nv < Skills[ni].skill.LocalValues.Count; nv++)
                {
                    if (Skills[ni].skill.LocalValues[nv].type == (int)VariableTypeEvent.WelnerixEvent)
                    {
                        SetWelnerixInternalValues(Skills[ni].skill.LocalValues[nv].varname, Skills[ni].skill.LocalValues[nv].o_value, WelnerixCommon.VariableOptions.Temporary);
                    }                    
                    if (Skills[ni].skill.LocalValues[nv].type == (int)VariableTypeEvent.Float)
                    {
                        SetFloatInternalValues(Skills[ni].skill.LocalValues[nv].varname, Skills[ni].skill.LocalValues[nv].f_value, WelnerixCommon.VariableOptions.Temporary);
                    }
                    if (Skills[ni].skill.LocalValues[nv].type == (int)VariableTypeEvent.GameObject)
                    {
                        SetGOInternalValues(Skills[ni].skill.LocalValues[nv].varname, Skills[ni].skill.LocalValues[nv].go_value, WelnerixCommon.VariableOptions.Temporary);
                    }
                    if (Skills[ni].skill.LocalValues[nv].type == (int)VariableTypeEvent.Vector3)
                    {
                        SetVector3InternalValues(Skills[ni].skill.LocalValues[nv].varname, Skills[ni].skill.LocalValues[nv].v3_value, WelnerixCommon.VariableOptions.Temporary);
                    }
                    if (Skills[ni].skill.LocalValues[nv].type == (int)VariableTypeEvent.Vector2)
                    {
                        SetVector2InternalValues(Skills[ni].skill.LocalValues[nv].varname, Skills[ni].skill.LocalValues[nv].v2_value, WelnerixCommon.VariableOptions.Temporary);
                    }
                    if (Skills[ni].skill.LocalValues[nv].type == (int)VariableTypeEvent.Bool)
                    {
                        SetBoolInternalValues(Skills[ni].skill.LocalValues[nv].varname, Skills[ni].skill.LocalValues[nv].b_value, WelnerixCommon.VariableOptions.Temporary);
                    }
                    if (Skills[ni].skill.LocalValues[nv].type == (int)VariableTypeEvent.AudioClip)
                    {
                        SetAudioClipInternalValues(Skills[ni].skill.LocalValues[nv].varname, Skills[ni].skill.LocalValues[nv].audio_value, WelnerixCommon.VariableOptions.Temporary);
                    }
                }
                // Only a Player-tagged object shows the cool-down.
                if (gameObject.tag == "Player")
                {
                    CountSkill(Skills[ni].skill.time_nextcountdown, Skills[ni].slot);
                }
                for (int ze = 0; ze < Skills[ni].skill.Events.Count; ze++)
                {
                    string instAfter = Skills[ni].skill.Events[ze].Instructions;
                    if (Skills[ni].skill.Events[ze].Name == "OnSkillStart")
                    {
                        // Both coroutines start now, so DestroySkillAfter's wait also counts from
                        // this moment.
                        StartCoroutine(StartSkillAfter("HitObject", Skills[ni].skill, instAfter));
                    }
                    if (Skills[ni].skill.Events[ze].Name == "OnSkillEnd")
                    {
                        evendone = true;
                        StartCoroutine(DestroySkillAfter("HitObject", Skills[ni].skill, instAfter));
                    }
                }
                if (!evendone)
                {
                    StartCoroutine(DestroySkillAfter("HitObject", Skills[ni].skill, string.Empty));
                }

                break;
            }
        }
    }

    /// <summary>
    /// Adds a child trigger sphere with radius skill.max_distance, driven by WelnerixDetect, and
    /// lists it in Detectors under name.
    /// </summary>
    public void SetDetector(string name, WelnerixSkill skill)
    {
        EvNode ev = new EvNode();
        ev.varname = name;
        ev.f_value = skill.max_distance;
        ev.go_value = new GameObject("Detector_" + ev.varname);
        if (ev.go_value == null)
        {
            return;
        }
        
        ev.go_value.transform.parent = this.transform;
        ev.go_value.transform.position = this.transform.position;

        // The sphere sits at 0.7 of the collider height above this object's origin, for example
        // 1.4 for a capsule of height 2, or at 1.3 without a capsule or box collider.
        float height = 1.3f;
        if (this.gameObject.GetComponent<CapsuleCollider>() != null)
        {
            height = this.gameObject.GetComponent<CapsuleCollider>().height * 0.7f;
        }
        else if (this.gameObject.GetComponent<BoxCollider>() != null)
        {
            height = this.gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.7f;
        }
        ev.go_value.transform.position += new Vector3(0.0f, height, 0.0f);
        ev.go_value.transform.rotation = this.transform.rotation;
        ev.go_value.layer = this.gameObject.layer;
        // A kinematic Rigidbody lets the trigger sphere report contacts while it follows this
        // object, without physics moving it.
        Rigidbody rb = ev.go_value.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        SphereCollider ts = ev.go_value.AddComponent<SphereCollider>();
        ts.isTrigger = true;
        ts.radius = ev.f_value;

        WelnerixDetect ts_det = ev.go_value.AddComponent<WelnerixDetect>();
        ts_det.ae = (WelnerixEvent)this;
        ts_det.skill = skill;
        ts_det.detector = ev.varname;
        Detectors.Add(ev);
    }
    /// <summary>
    /// Destroys and unlists the first detector with this name. RunSkill always uses HitObject, so
    /// overlapping skills remove their spheres in creation order.
    /// </summary>
    public void DelDetector(string name)
    {
        for (int i = 0; i < Detectors.Count; i++)
        {
            if (Detectors[i].varname == name)
            {
                Object.Destroy(Detectors[i].go_value);
                Detectors.RemoveAt(i);
                return;
            }
        }
    }
    public WelnerixEvent FindBiggestEnemy()
    {
        return null;
    }
    /// <summary>
    /// Returns the first object in contact whose tag and object attitudes (types 0 and 1) sum below
    /// -0.49, and stores it as FirstEnemy; with no such object it stores null. Example: a tag
    /// attitude of -0.3 plus a personal one of -0.3 gives -0.6, an enemy, while either alone is
    /// not. Class attitudes count only in GetAttitudeToObject.
    /// </summary>
    public WelnerixEvent FindFirstEnemy()
    {
        for (int a = 0; a < InteractObjects.Count; a++)
        {
            float attitudeSum = 0;
            for (int nr = 0; nr < Attitudes.Count; nr++)
            {
                if ((Attitudes[nr].type == 0) && (InteractObjects[a].gameObject.tag == Attitudes[nr].s_value))
                {
                    attitudeSum = attitudeSum + Attitudes[nr].f_value;
                }
                if ((Attitudes[nr].type == 1) && (InteractObjects[a] == Attitudes[nr].o_value))
                {
                    attitudeSum = attitudeSum + Attitudes[nr].f_value;
                }
            }
            if (attitudeSum < -0.49f)
            {
                SetWelnerixInternalValues("FirstEnemy", InteractObjects[a]);
                return InteractObjects[a];
                
            }
        }
        SetWelnerixInternalValues("FirstEnemy", null);
        return null;
    }
    /// <summary>
    /// Sums the attitudes that apply to obj. A personal (type 1) match adds its value and ends the
    /// loop, so entries after it are not counted. Example: entries [tag -0.5, personal +1, class
    /// -2] give 0.5. A null obj gives 0.
    /// </summary>
    public float GetAttitudeToObject(WelnerixEvent obj)
    {
        if (obj == null) return 0;
        float attitudeSum = 0;
        for (int nr = 0; nr < Attitudes.Count; nr++)
        {

            if ((Attitudes[nr].type == 1) && (Attitudes[nr].o_value == obj))
            {
                attitudeSum = attitudeSum + Attitudes[nr].f_value;
                break;
            }
            if ((Attitudes[nr].type == 2) && (obj.ExistClass( Attitudes[nr].s_value)))
            {
                attitudeSum = attitudeSum + Attitudes[nr].f_value;
                
            }
            if ((Attitudes[nr].type == 0) && (Attitudes[nr].s_value == obj.tag))
            {
                attitudeSum = attitudeSum + Attitudes[nr].f_value;
            }

        }
        return attitudeSum;
    }
    /// <summary>
    /// Sets rather than adds: the personal attitude toward obj becomes val, and a type 1 entry is
    /// created if none exists.
    /// </summary>
    public void AttitudeToObject(WelnerixEvent obj, float val)
    {
        for (int nr = 0; nr < Attitudes.Count; nr++)
        {
            if ((Attitudes[nr].type == 1) && (Attitudes[nr].o_value == obj))
            {
                Attitudes[nr].f_value = val;
                return;
            }
        }
        EvNode attitude = new EvNode();
        attitude.type = 1;
        attitude.o_value = obj;
        attitude.f_value = val;
        Attitudes.Add(attitude);
    }
    /// <summary>
    /// The local position becomes v.
    /// </summary>
    public void SetLocalPosition (Vector3 v)
    {
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.transform.localPosition = v;
    }
    /// <summary>
    /// The local rotation becomes the Euler angles v, applied by Rotate in local space starting
    /// from identity.
    /// </summary>
    public void SetLocalRotation(Vector3 v)
    {
        gameObject.transform.localRotation  = Quaternion.identity;
        gameObject.transform.transform.Rotate(v);
    }
   
    /// <summary>
    /// Returns the slot's worn item only when the item itself fits the slot; a component attached
    /// through ItemComponents is not returned.
    /// </summary>
    public WelnerixEvent GetItemInEquipmentSlot(string slot)
    {
        if ((EquipmentSlots != null) )
        {
            for (int s = 0; s < EquipmentSlots.Count; s++)
            {
                if ((EquipmentSlots[s].o_value != null) && (EquipmentSlots[s].go_value != null))
                {
                    if ((EquipmentSlots[s].varname == slot)&& (EquipmentSlots[s].o_value.EquipmentSlot == EquipmentSlots[s].varname))
                    {
                        WelnerixEvent prefab = EquipmentSlots[s].o_value;
                        return prefab;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// The name is returned without "(Clone)".
    /// </summary>
    public string GetItemNameInEquipmentSlot(string slot)
    {
        WelnerixEvent prefab = GetItemInEquipmentSlot(slot);
        if (prefab != null)
        {
            return prefab.gameObject.name.Replace("(Clone)", string.Empty);
        }
        return string.Empty;
    }
   
    /// <summary>
    /// Sets the layer on go and on every descendant, recursively.
    /// </summary>
    public void ChangeLayers(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
        {
            ChangeLayers(child.gameObject, layer);
        }
    }
    /// <summary>
    /// Methods for weapons
    /// </summary>
    public void Shoot()
    {
       
        // Starts firing with the in-use item whose Keywords contain "shoot". The gun is prepared
        // with OnEnableGun, this holder's shooting flag is set, and the gun's fire flag is raised
        // for its next UpdateGun.
        WelnerixEvent wep = GetUseItem("shoot");
        if (wep != null)
        {
            wep.OnEnableGun();
            shooting = true;
            wep.fire=true;
        }
    }
    /// <summary>
    /// Clears the holder's shooting flag and fires OnShootStart on the gun.
    /// </summary>
    public void ShootStart()
    {
        shooting = false;
        WelnerixEvent wep = GetUseItem("shoot");
        if (wep != null)
        {
            wep.CallEvent("OnShootStart");

        }
    }
    /// <summary>
    /// Clears the holder's shooting flag and the gun's fire flag, then fires OnShootStop on the
    /// gun.
    /// </summary>
    public void ShootStop()
    {
        shooting = false;
        WelnerixEvent wep = GetUseItem("shoot");
        if (wep != null)
        {
            wep.fire = false;
            wep.CallEvent("OnShootStop");

        }
    }

    /// <summary>
    /// Appends the first skill in pv.welnerixDB.skills with this symbol. A skill already in Skills
    /// is added again, and RunSkill keeps using the earlier entry.
    /// </summary>
    public void AddSkill(string skill_symbol,bool enable=true)
    {
        foreach(WelnerixSkill ask in pv.welnerixDB.skills)
        {
            if (ask.skill_symbol == skill_symbol)
            {
                WelnerixElementNode aen = new WelnerixElementNode();
                aen.skill = ask;
                aen.enable = enable;
                Skills.Add(aen);
                break;
            }
        }

    }
    /// <summary>
    /// Makes item the one in use for a keyword group. The first pass ends every other selected item
    /// or component whose Keywords contain keywords, calling OnEndUse and freeing its slot; an
    /// empty keywords matches all, since every string contains "". The second pass selects item, or
    /// the component equal to it, puts it in its slot and calls OnStartUse. Example: with "shoot",
    /// a selected pistol ends and the rifle passed in starts.
    /// </summary>
    public void UseItem(WelnerixEvent item, string keywords="",int weapontype=0)
    {
        for (int ni = 0; ni < Items.Count; ni++)
        {
            if (Items[ni].o_value != null)
            {
                for (int nc = 0; nc < Items[ni].o_value.ItemComponents.Count; nc++)
                {
                    if ((Items[ni].o_value.ItemComponents[nc].o_value != null) && (Items[ni].o_value.ItemComponents[nc].o_value != item) && (Items[ni].o_value.ItemComponents[nc].o_value.Keywords.Contains(keywords)) && Items[ni].o_value.ItemComponents[nc].select)
                    {
                        Items[ni].o_value.ItemComponents[nc].select = false;
                        Items[ni].o_value.ItemComponents[nc].o_value.CallEvent("OnEndUse");
                        SetOffInItemEquipment(Items[ni].o_value.ItemComponents[nc].o_value);
                        UpdateEquioment();
                    }

                }
            }
            // For item itself with weapon types, use ends when its current weapon type is not the
            // requested one, though select stays set for the second pass.
            if ((Items[ni].o_value != null) && (Items[ni].select) && (Items[ni].o_value == item)&& (Items[ni].o_value.weaponsTypes.Count > 0))
            {
                for (int i = 0; i < Items[ni].o_value.weaponsTypes.Count; i++)
                {
                    if((weapontype!=i)&&(Items[ni].o_value.currWeaponId == i))
                    {
                        Items[ni].o_value.CallEvent("OnEndUse");
                        SetOffInItemEquipment(Items[ni].o_value);
                        UpdateEquioment();
                    }
                }
            }
            else
            if ((Items[ni].o_value != null) && (Items[ni].o_value != item) && (Items[ni].o_value.Keywords.Contains(keywords)) && Items[ni].select)
            {
                Items[ni].select = false;
                Items[ni].o_value.CallEvent("OnEndUse");
                SetOffInItemEquipment(Items[ni].o_value);
                UpdateEquioment();
            }

        }
        if (item != null)
        {
            for (int ni = 0; ni < Items.Count; ni++)
            {
                if (Items[ni].o_value != null)
                {
                    for (int nc = 0; nc < Items[ni].o_value.ItemComponents.Count; nc++)
                    {
                        // A matching component is selected and started, and the method returns.
                        if ((Items[ni].o_value.ItemComponents[nc].o_value != null)  && (Items[ni].o_value.ItemComponents[nc].o_value == item) && (Items[ni].o_value.ItemComponents[nc].o_value.Keywords.Contains(keywords)) && (!Items[ni].o_value.ItemComponents[nc].select))
                        {
                            SetOnInItemEquipment(Items[ni].o_value.ItemComponents[nc].o_value);
                            Items[ni].o_value.ItemComponents[nc].select = true;
                            UpdateEquioment();
                            Items[ni].o_value.ItemComponents[nc].o_value.CallEvent("OnStartUse");
                            return;
                        }
                    }
                }
                if ((Items[ni].o_value != null) && (Items[ni].o_value == item) && (Items[ni].o_value.weaponsTypes.Count > 0)   && (Items[ni].o_value.Keywords.Contains(keywords)))
                {
                    for (int i = 0; i <Items[ni].o_value.weaponsTypes.Count; i++)
                    {
                        // The weapon is switched and restarted when the requested type differs
                        // from the current one or the item was not selected. Asking again for the
                        // current type of a selected weapon does nothing.
                        if(weapontype==i)
                        { 
						if ((Items[ni].o_value.currWeaponId != i) || (!Items[ni].select))
                        {
                            Items[ni].o_value.SetWeaponType(i);
                            SetOnInItemEquipment(Items[ni].o_value);
                            Items[ni].select = true;
                            UpdateEquioment();
                                Items[ni].o_value.CallEvent("OnStartUse");
                            }
						}
					}
				}
                else
                if ((Items[ni].o_value != null) && (Items[ni].o_value == item) && (Items[ni].o_value.Keywords.Contains(keywords)) && (!Items[ni].select)&&(Items[ni].o_value.weaponsTypes.Count == 0))
                {
						
                        // A plain item starts only when it was not already selected.
                        SetOnInItemEquipment(Items[ni].o_value);
                        Items[ni].select = true;
                        UpdateEquioment();
						Items[ni].o_value.CallEvent("OnStartUse");
				}
				
                

            }
        }
    }

    /// <summary>
    /// Returns the first in-use entry whose Keywords contain keywords, checking each item's
    /// components before the item itself. Components count even when their item is not selected.
    /// </summary>
    public WelnerixEvent GetUseItem(string keywords = "")
    {
        for (int ni = 0; ni < Items.Count; ni++)
        {
            if (Items[ni].o_value != null)
            {
                for (int nc = 0; nc < Items[ni].o_value.ItemComponents.Count; nc++)
                {
                    if ((Items[ni].o_value.ItemComponents[nc].o_value != null) && (Items[ni].o_value.ItemComponents[nc].o_value.Keywords.Contains(keywords)) && Items[ni].o_value.ItemComponents[nc].select)
                    {
                        return Items[ni].o_value.ItemComponents[nc].o_value;
                    }
                }
            }
            if ((Items[ni].o_value != null) && (Items[ni].o_value.Keywords.Contains(keywords)) && Items[ni].select)
            {
                return Items[ni].o_value;
            }

        }
        return null;
    }

    public string GetUseItemName(string keywords = "")
    {
        WelnerixEvent prefab = GetUseItem(keywords);
        if (prefab != null)
        {
            return prefab.gameObject.name.Replace("(Clone)", string.Empty);
        }
        return string.Empty;
    }
    /// <summary>
    /// Index in Items of the first selected matching item; components are not considered, and -1
    /// means none.
    /// </summary>
    public int GetUseItemId(string keywords = "")
    {
        for (int ni = 0; ni < Items.Count; ni++)
        {
            if ((Items[ni].o_value != null) && (Items[ni].o_value.Keywords.Contains(keywords)) && Items[ni].select)
            {
                return ni;
            }

        }
        return -1;

    }
    public void SetOnInItemEquipment(WelnerixEvent item)
    {
        // Wears item in the slot named by its EquipmentSlot, provided it is in Items. The slot's
        // b_value and last_bool are cleared so UpdateEquioment places and shows it, and the item's
        // inventory entry gets last_int -100.
        if ((item != null) && (item.EquipmentSlot != string.Empty))
        {
            EvNode i = null;
            for (int ni = 0; ni < Items.Count; ni++)
            {
                // The loop does not stop at a match, so the last Items entry holding item is the
                // one updated.
                if (item == Items[ni].o_value)
                {
                    i = Items[ni];
                }
            }
            if (i != null)
            {
                for (int s = 0; s < EquipmentSlots.Count; s++)
                {
                    if (item.EquipmentSlot == EquipmentSlots[s].varname)
                    {
                        // The item worn there before is released: hidden, no longer in use, and
                        // back in the inventory.
                        if (EquipmentSlots[s].o_value != null && EquipmentSlots[s].o_value != item)
                        {
                            Items.FindAll(e => e.o_value == EquipmentSlots[s].o_value).ForEach(e => e.select = false);
                            SetOffInItemEquipment(EquipmentSlots[s].o_value);
                        }
                        EquipmentSlots[s].b_value = false;
                        EquipmentSlots[s].last_bool = false;
                        EquipmentSlots[s].o_value = item;

                        i.last_int = -100;
                        
                        return;
                    }
                }
            }
        }
       
    }
    /// <summary>
    /// Takes item out of its slot. The slot's object is deactivated and cleared, and the inventory
    /// entry gets last_int -1. item must not be null, and the slot named by its EquipmentSlot must
    /// hold an object.
    /// </summary>
    public void SetOffInItemEquipment(WelnerixEvent item)
    {
        if (item.EquipmentSlot != string.Empty)
        {
            EvNode i = null;
            for (int ni = 0; ni < Items.Count; ni++)
            {
                if (item == Items[ni].o_value)
                {
                    i = Items[ni];
                }
            }
            if (i != null)
            {
                for (int s = 0; s < EquipmentSlots.Count; s++)
                {
                    if (item.EquipmentSlot == EquipmentSlots[s].varname)
                    {
                        EquipmentSlots[s].b_value = false;
                        EquipmentSlots[s].last_bool = false;
                        EquipmentSlots[s].o_value.gameObject.SetActive(false);
                        EquipmentSlots[s].o_value = null;

                        i.last_int = -1;

                        return;
                    }
                }
            }
        }
    }
    // Методы для квестов
    public WelnerixDialog AddQuestToList(WelnerixDialog q)
    {
        // Returns the listed quest with the same dialog_symbol, or lists q itself, so callers
        // always work on the listed instance. A null q gives null.
        if (q!=null)
        { 
            foreach(WelnerixDialog nq in Quests)
            {
                if (nq.dialog_symbol == q.dialog_symbol)
                {
                    return nq;
                }
            }
            Quests.Add(q);
            return q;
        }
        return null;
    }
  
    /// <summary>
    /// Sets active on each listed quest with this symbol. A selected quest's marker is shown at its
    /// stored TargetMarker without changing it.
    /// </summary>
    public void SelectQuest(string qname, bool select)
    {
        foreach(WelnerixDialog q in Quests)
        {
            if (q.dialog_symbol == qname)
            {
                if (select == true)
                {
                    q.active = 1;
                    GameObject qobj = q.GetGOLocalValues("TargetMarker");
                    if (qobj != null)
                    {
                        QuestMarkerGO(qname, qobj.gameObject,true,0,string.Empty);
                    }
                    else
                    {
                        QuestMarkerGO(qname, null,true,0, string.Empty);
                    }
                }
                else
                {
                    q.active = 0;
                }
            }
        }
        // The same sweep also ends QuestMarkerGO; here it removes the markers of a quest just
        // deselected.
        for(int a = 0; a < qMarkers.Count; a++)
        {
            if ((qMarkers[a] != null) && (!Quests.Contains(qMarkers[a].GetComponent<PointOfInterestMarker>().quest) || (qMarkers[a].GetComponent<PointOfInterestMarker>().quest.active == 0)))
            {
                Object.Destroy(qMarkers[a]);
                qMarkers.RemoveAt(a);
                a--;
            }
        }
    }
    /// <summary>
    /// Accepts the first quest in pv.Dialogs whose name or symbol is qname. It is listed, or the
    /// listed copy is reused, made active, and given a marker at its TargetMarker, which is stored
    /// again.
    /// </summary>
    public void AcceptQuest(string qname)
    {
        foreach (WelnerixDialog q in pv.Dialogs)
        {
            if ((q.dialog_name == qname)||(q.dialog_symbol == qname))
            {
                WelnerixDialog newn = AddQuestToList(q);
                newn.active = 1;
                GameObject qobj = newn.GetGOLocalValues("TargetMarker");
                if (qobj != null)
                {
                    QuestMarkerGO(qname, qobj.gameObject,false,0, string.Empty);
                }
                else
                {
                    QuestMarkerGO(qname, null,false,0, string.Empty);
                }
                return;
            }
        }
    }
    /// <summary>
    /// Symbol matches take priority over name matches across all listed quests.
    /// </summary>
    public WelnerixDialog GetQuest(string qname)
    {
        foreach (WelnerixDialog q in Quests)
        {
            if (q.dialog_symbol == qname)
            {
                return q;
            }
        }
        foreach (WelnerixDialog q in Quests)
        {
            if (q.dialog_name == qname)
            {
                return q;
            }
        }
        return null;
    }
    /// <summary>
    /// / Методы для квестов
    /// </summary>
    /// <param name="qname"></param>
    /// <param name="quest_varname"></param>
    /// <returns></returns>
    public string GetQuestValueAsString(string qname, string quest_varname)
    {
        // Quest getters find the quest by symbol first, then by name. They return an empty string,
        // null, 0, false or a zero vector when none matches.
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetStringLocalValues(quest_varname);
        }
        return string.Empty;
    }
    public WelnerixEvent GetQuestValueAsWelnerix(string qname, string quest_varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetWelnerixLocalValues(quest_varname);
        }
        return null;
    }
    public float GetQuestValueAsFloat(string qname, string quest_varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetFloatLocalValues(quest_varname);
        }
        return 0;
    }
    public GameObject GetQuestValueAsGameObject(string qname, string quest_varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetGOLocalValues(quest_varname);
        }
        return null;
    }
    public Vector3 GetQuestValueAsVector3(string qname, string quest_varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetVector3LocalValues(quest_varname);
        }
        return Vector3.zero;
    }
    public Vector2 GetQuestValueAsVector2(string qname, string quest_varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetVector2LocalValues(quest_varname);
        }
        return Vector2.zero;
    }
    public bool GetQuestValueAsBool(string qname, string quest_varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetBoolLocalValues(quest_varname);
        }
        return false;
    }
    public AudioClip GetQuestValueAsAudioClip(string qname, string quest_varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetACLocalValues(quest_varname);
        }
        return null;
    }

    public void SetQuestValueAsString(string qname, string quest_varname, string value)
    {
        // Quest setters do nothing when no listed quest matches by symbol or name.
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsString(quest_varname, value);
        }
    }
    public void SetQuestValueAsWelnerixEvent(string qname, string quest_varname,WelnerixEvent value)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsWelnerixEvent(quest_varname, value);
        }
    }
    public void SetQuestValueAsFloat(string qname, string quest_varname, float value)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsFloat(quest_varname, value);
        }
    }
    public void SetQuestValueAsGameObject(string qname, string quest_varname, GameObject value)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsGameObject(quest_varname, value);
        }
    }
    public void SetQuestValueAsVector3(string qname, string quest_varname, Vector3 value)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsVector3(quest_varname, value);
        }
    }
    public void SetQuestValueAsVector2(string qname, string quest_varname, Vector2 value)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsVector2(quest_varname, value);
        }
    }
    public void SetQuestValueAsBool(string qname, string quest_varname, bool value)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsBool(quest_varname, value);
        }
    }
    public void SetQuestValueAsAudioClip(string qname, string quest_varname, AudioClip value)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsAudioClip(quest_varname, value);
        }
    }
    /// <summary>
    /// Same result as GetQuestStatus.
    /// </summary>
    public string CheckQuestStatus(string qname)
    {
        return GetQuestValueAsString(qname, "QuestStatus");
    }
    public string GetQuestStatus(string qname)
    {
        return GetQuestValueAsString(qname, "QuestStatus");
    }
    public void SetQuestStatus(string qname,string val)
    {
        SetQuestValueAsString(qname, "QuestStatus",val);
    }
    /// <summary>
    /// A listed quest counts as accepted unless its status is "rejected".
    /// </summary>
    public bool IsQuestAccepted(string qname)
    {
        if (GetQuest(qname) == null) return false;
        if (GetQuestValueAsString(qname, "QuestStatus") == "rejected") return false;
        return true;
    }
     
    /// <summary>
    /// False when the quest is not listed; otherwise the quest's own done flag for varname.
    /// </summary>
    public bool GetDoneQuestValue(string qname, string varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            return q.GetDoneQuestValue(varname);
        }
        return false;
    }
    public void SetDoneQuestValue(string qname, string varname)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetDoneQuestValue(varname, true);
        }
    }
    /// <summary>
    /// Stores info as the quest's QuestInfo text and rebuilds the HUD list. Under
    /// /Welnerix/WelnerixHUDPOIUI, the QuestInfo object keeps its child named questnr as a template
    /// and loses its other children. One active copy per listed quest then shows that quest's text
    /// in its marker colour.
    /// </summary>
    public void QuestInfo(string qname,string info)
    {
        WelnerixDialog q = GetQuest(qname);
        if (q != null)
        {
            q.SetLocalValueAsString("QuestInfo", info);
        }

        GameObject hud = GameObject.Find("/Welnerix/WelnerixHUDPOIUI");
        if (hud != null)
        {
            foreach (Transform Child in hud.gameObject.transform)
            {
                if (Child.gameObject.name == "QuestInfo")
                {
                    GameObject lineTemplate = null;
                    GameObject questInfo = Child.gameObject;
                    foreach (Transform infoChild in Child)
                    {
                        if (infoChild.gameObject.name == "questnr")
                        {
                            lineTemplate = infoChild.gameObject;
                        }
                        else
                        {
                            // Destroy takes effect at the end of the frame, so this loop over the
                            // children still runs over all of them.
                            Object.Destroy(infoChild.gameObject);
                        }

                    }
                    if (lineTemplate != null)
                    {
                        foreach (WelnerixDialog quest in Quests)
                        {
                            GameObject line = UnityEngine.Object.Instantiate<GameObject>(lineTemplate.gameObject);
                            line.transform.SetParent(questInfo.transform);
                            line.GetComponent<Text>().text = quest.GetStringLocalValues("QuestInfo");
                            line.GetComponent<Text>().color = quest.QuestMarkerColor;
                            line.SetActive(true);
                        }
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// name must match an active object; a null result throws when its gameObject is read.
    /// </summary>
    public void QuestMarkerByName(string qname, string name)
    {
        GameObject opj = GameObject.Find(name);
        QuestMarkerGO(qname, opj.gameObject,false);
    }
    /// <summary>
    /// Adds one more marker for the quest, at the named object.
    /// </summary>
    public void QuestMarkerByNameAdd(string qname, string name)
    {
        GameObject opj = GameObject.Find(name);
        QuestMarkerGO(qname, opj.gameObject, false,1);
    }
    /// <summary>
    /// Removes the quest's first marker whose idname is name.
    /// </summary>
    public void QuestMarkerByNameRemove(string qname, string name)
    {
        QuestMarkerGO(qname, null, false,-1,name);
    }
    public void QuestMarker(string qname, WelnerixEvent mobj)
    {
        QuestMarkerGO(qname, mobj.gameObject,false);
    }
    /// <summary>
    /// Creates, moves or removes the HUD marker of a quest. add -1 removes the quest's first marker
    /// with idname and nothing else, add 1 adds another marker even when the quest has one, and 0
    /// reuses the existing one. onlyShow leaves the quest's stored TargetMarker unchanged.
    /// </summary>
    public void QuestMarkerGO(string qname, GameObject mobj,bool onlyShow,int add=0, string idname = "")
    {
        WelnerixDialog q = GetQuest(qname);
        // The target's name becomes the marker id unless an id is given.
        if ((idname == string.Empty) && (mobj != null))
        {
            idname = mobj.name;
        }
        if (add == -1)
        {
            for (int a = 0; a < qMarkers.Count; a++)
            {
                // Only a marker of this quest is removed; markers with the same id for other
                // quests stay.
                if ((qMarkers[a].GetComponent<PointOfInterestMarker>().idname == idname) && (qMarkers[a].GetComponent<PointOfInterestMarker>().quest == q))
                {
                    Object.Destroy(qMarkers[a]);
                    qMarkers.RemoveAt(a);
                    a--;

                    mobj = null;
                    return;
                }
            }
            return;
        }
        GameObject marker = null;
        // With add 0, the first marker already linked to the quest is reused. If there is none, a
        // null target ends the call.
        for (int a = 0; a < qMarkers.Count; a++)
        {
            if (qMarkers[a] != null)
            {
                PointOfInterestMarker po = qMarkers[a].GetComponent<PointOfInterestMarker>();
                if (po.quest == q)
                {
                    marker = qMarkers[a].gameObject;
                    break;
                }
            }
        }
        if ((marker == null) && (mobj == null)) return;

        // A new marker is cloned from the PointsOfInterestMarker template under QuestMarkers in
        // the HUD and listed in qMarkers.
        if ((marker == null)||(add==1))
        {
            GameObject poiHud = GameObject.Find("/Welnerix/WelnerixHUDPOIUI");
            if (poiHud != null)
            {
                foreach (Transform child in poiHud.gameObject.transform)
                {
                    if (child.gameObject.name == "QuestMarkers")
                    {
                        foreach (Transform markerTemplate in child.gameObject.transform)
                        {
                            if (markerTemplate.gameObject.name == "PointsOfInterestMarker")
                            {
                                marker = UnityEngine.Object.Instantiate<GameObject>(markerTemplate.gameObject);
                                marker.transform.SetParent(child);
                                qMarkers.Add(marker);
                            }
                        }
                        break;
                    }
                }
            }
        }
        if (marker != null)
        {
            // The marker is shown only while the quest is active, and it takes the quest's marker
            // colour.
            if (q != null)
            {
                if (!onlyShow)
                {
                    q.SetLocalValueAsGameObject("TargetMarker", mobj);
                }
                if (q.active > 0)
                {
                    marker.SetActive(true);
                }
                else
                {
                    marker.SetActive(false);
                }
                marker.GetComponent<PointOfInterestMarker>().quest = q;
                marker.GetComponent<PointOfInterestMarker>().GetComponent<Image>().color = q.QuestMarkerColor;
            }
            // A null target clears the marker's target and id.
            if (mobj == null)
            { 
                 marker.GetComponent<PointOfInterestMarker>().TargetMarker = null;
                marker.GetComponent<PointOfInterestMarker>().idname = string.Empty;
            }
            else
            {
                 marker.GetComponent<PointOfInterestMarker>().TargetMarker = mobj.transform;
                marker.GetComponent<PointOfInterestMarker>().idname = idname;
            }
        }
        // Markers with no listed quest, or whose quest has become inactive, are destroyed on every
        // call.
        for (int a = 0; a < qMarkers.Count; a++)
        {
            if ((qMarkers[a] != null) && (!Quests.Contains(qMarkers[a].GetComponent<PointOfInterestMarker>().quest) || (qMarkers[a].GetComponent<PointOfInterestMarker>().quest.active == 0)))
            {
                Object.Destroy(qMarkers[a]);
                qMarkers.RemoveAt(a);
                a--;
            }
        }
    }
    /// <summary>
    /// Keeps the quest's marker but clears its target and the stored TargetMarker.
    /// </summary>
    public void QuestMarkerOff(string qname)
    {
        QuestMarkerGO(qname, null,false);
    }

    /// <summary>
    /// Stores who under Last plus what; for example, what "Hit" sets LastHit.
    /// </summary>
    public void WhatIDo(WelnerixEvent who, string what )
    {
        SetWelnerixInternalValues("Last"+what, who);
    }
    /// <summary>
    /// Cycles forward with wrap-around: with three types, 2 goes to 0, and from -1 it selects 0.
    /// Returns -1 when there are no types.
    /// </summary>
    public int SetNextWeaponType()
    {
        if (weaponsTypes.Count == 0) return -1;
        if (currWeaponId +1 == weaponsTypes.Count)
        {
            return SetWeaponType(0);

        }
        return SetWeaponType(currWeaponId + 1);
    }
    /// <summary>
    /// Cycles backward: 0 goes to the last type, and from -1 the request for -2 fails and leaves no
    /// type selected.
    /// </summary>
    public int SetPrevWeaponType()
    {
        if (weaponsTypes.Count == 0) return -1;
        if (currWeaponId == 0)
        {
            return SetWeaponType(weaponsTypes.Count - 1);

        }
        return SetWeaponType(currWeaponId - 1);
    }

    /// <summary>
    /// A valid index, 0 to Count - 1, selects that weapon. Anything else sets currWeaponId to -1,
    /// leaves currWeapon as it was, and returns -1.
    /// </summary>
    public int SetWeaponType(int type)
    {
        if ((type >= 0) && (weaponsTypes.Count > 0) && (weaponsTypes.Count >= (type + 1)))
        {
            currWeapon = weaponsTypes[type];
            currWeaponId = type;
            // Once the gun is enabled, a newly chosen type is prepared as OnEnableGun prepares
            // the first.
            if (enablegunstart)
            {
                enablegunstart = false;
                OnEnableGun();
            }
            return type;
        }
        currWeaponId = -1;
        return -1;
        
    }
    public int GetWeaponType()
    {
        return currWeaponId;
    }
    public string GetWeaponTypeName()
    {
        // An out-of-range id is reset to -1 and gives an empty name.
        if ((currWeaponId < 0) || (currWeaponId >= weaponsTypes.Count))
        {
            currWeaponId = -1;
            return string.Empty;
        }
        return currWeapon.weaponTypeName;
    }
    /// <summary>
    /// Turns off the muzzle emitter, every capsule emitter and the shot light. UpdateGun calls it
    /// on each frame that fire is false.
    /// </summary>
    private void OnDisableGun()
    {
        if (currWeapon.shotingEmitter != null)
        {
            currWeapon.shotingEmitter.ChangeState(false);
        }
        if (currWeapon.capsuleEmitter != null)
        { 
            for (int i = 0; i < currWeapon.capsuleEmitter.Count; i++)
            {
                if (currWeapon.capsuleEmitter[i] != null)
                {
                    currWeapon.capsuleEmitter[i].emit = false;
                }
            }
        }
        if (currWeapon.shotLight != null)
        {
            currWeapon.shotLight.enabled = false;
        }
    }
    /// <summary>
    /// Prepares the current weapon and sets enablegunstart, which UpdateGun requires. The reset
    /// inside the if runs only when enablegunstart is false, on first use or after SetWeaponType
    /// cleared it. It resets the reload timer and state, sets shootDelay to 1 / fireRate (fireRate
    /// 10 gives 0.1 s), and starts a reload for an empty magazine. The burst count is refilled on
    /// every call.
    /// </summary>
    private void OnEnableGun()
    {
        if (weaponsTypes.Count == 0) return;
        if (currWeaponId == -1) return;
        currWeapon = weaponsTypes[currWeaponId];
        fire = false;
        if (enablegunstart == false)
        {
            currWeapon.reloadTimer = 0;
            reloading = false;
            currWeapon.shootDelay = 1.0f / currWeapon.fireRate;
            if (currWeapon.currentRounds == 0)
            {
                TryToReload();
            }
        }
        currWeapon.cBurst = currWeapon.burstRate;
        // A projectile prefab switches the weapon to physical projectiles.
        if (currWeapon.projectilePrefab != null)
        {
            currWeapon.fireType = WelnerixObjCommon.FireType.PHYSIC_PROJECTILE;
        }
        if (currWeapon.shotLight != null)
        {
            currWeapon.shotLight.enabled = false;
        }
        // The child of shotingEmitter named bullet_trace, if there is one, is turned toward each
        // impact by GenerateGraphicStuff.
        currWeapon.shottingParticles = null;
        if (currWeapon.shotingEmitter != null)
        { 
            for (int i = 0; i < currWeapon.shotingEmitter.transform.childCount; i++)
            {
                if (currWeapon.shotingEmitter.transform.GetChild(i).name == "bullet_trace")
                {
                    currWeapon.shottingParticles = currWeapon.shotingEmitter.transform.GetChild(i);
                    break;
                }
            }
        }
        enablegunstart = true;
    }


    /// <summary>
    /// Fires one shot when fire is set, no reload is running, a round is loaded, the next shot is
    /// due and burst shots remain. Each shot schedules the next at now plus shootDelay, uses up a
    /// burst shot in BURST mode, and spends a round, reloading at zero when autoReload is on.
    /// Otherwise the flash goes off 0.1 s after the last shot, and an empty automatic weapon starts
    /// reloading.
    /// </summary>
    private void HandleShooting()
    {

        if (fire && !reloading)
        {
            if (currWeapon.currentRounds > 0)
            {
                if ((Time.time > currWeapon.lastShootTime) && (currWeapon.cBurst>0)) 
                {
                    currWeapon.lastShootTime = Time.time + currWeapon.shootDelay;
                    if (currWeapon.autoReload == false && currWeapon.currentRounds <= 0)
                    {
                        ShootStop();
                        return;
                    }
                    switch (currWeapon.fireMode)
                    {
                        case FireMode.SEMI_AUTO:
                            break;


                        case FireMode.BURST:
                            currWeapon.cBurst--;
                            break;
                    }



                    switch (currWeapon.fireType)
                    {
                        case FireType.RAYCAST:
                            Shoot2();
                            break;


                        case FireType.PHYSIC_PROJECTILE:
                            Shoot2();
                            break;
                    }




                    // Shoot2 clears fire after every shot, so another shot needs fire raised
                    // again, which GetUserInputs does each frame while Fire1 is held.
                    currWeapon.currentRounds--;
                    if (currWeapon.autoReload && currWeapon.currentRounds <= 0)
                    {
                        TryToReload();
                    }
                }
                else if (Time.time > (currWeapon.lastShootTime - currWeapon.shootDelay + 0.1f))
                {
                    if (currWeapon.shotingEmitter != null)
                    {
                        currWeapon.shotingEmitter.ChangeState(false);
                    }
                    if (currWeapon.shotLight != null)
                    {
                        currWeapon.shotLight.enabled = false;
                    }
                }
            }
            else if (currWeapon.autoReload)
            {
                if (currWeapon.shotingEmitter != null)
                {
                    currWeapon.shotingEmitter.ChangeState(false);
                }
                if (currWeapon.shotLight != null)
                {
                    currWeapon.shotLight.enabled = false;
                }
                if (reloading == false)
                {
                    TryToReload();
                }

            }
        }
        else
        {
            if (currWeapon.shotingEmitter != null)
            {
                currWeapon.shotingEmitter.ChangeState(false);
            }
            if (currWeapon.shotLight != null)
            {
                currWeapon.shotLight.enabled = false;
            }
        }
    }

    /// <summary>
    /// Plays the shot: ejects a capsule from each emitter, plays the sound, and turns on the flash
    /// and light, then raycasts or launches a projectile according to fireType. capsuleEmitter
    /// entries must not be null.
    /// </summary>
    public void Shoot2()
    {
        if (currWeapon.capsuleEmitter != null)
        { 
            for (int i = 0; i < currWeapon.capsuleEmitter.Count; i++)
            {
                currWeapon.capsuleEmitter[i].Emit();
            }
        }
        PlayShootSound();

        if (currWeapon.shotingEmitter != null)
        {
            currWeapon.shotingEmitter.ChangeState(true);
        }
        if (currWeapon.shotLight != null)
        {
            currWeapon.shotLight.enabled = true;
        }

        switch (currWeapon.fireType)
        { 
            case FireType.RAYCAST:
                CheckRaycastHit();
                break;


            case FireType.PHYSIC_PROJECTILE:
                LaunchProjectile();
                break;
        }
        fire = false;
    }

    /// <summary>
    /// Launches projectilePrefab, which must carry a Grenade, from the weapon reference or from one
    /// unit in front of the camera. The grenade's owner is the weapon's Owner, or this object when
    /// there is none.
    /// </summary>
    public void LaunchProjectile()
    {
        Vector3 origin = Vector3.zero;
        if (currWeapon.weaponTransformReference != null)
        {
            origin = currWeapon.weaponTransformReference.position;
        }
        else
        {
            origin = pv.GameCamera.transform.position + (pv.GameCamera.transform.rotation * Vector3.forward);
        }
        GameObject projectile = Instantiate(currWeapon.projectilePrefab, origin, Quaternion.identity);
        Grenade grenade = projectile.GetComponent<Grenade>();
        grenade.soldierCamera = pv.GameCamera;
        grenade.owner = GetWelnerixInternalValues("Owner");
        if (grenade.owner == null)
        {
            grenade.owner = (WelnerixEvent)this;
        }
        grenade.SetActive();
        projectile.transform.rotation = pv.GameCamera.transform.rotation;
        Rigidbody rb = projectile.GetComponentInChildren<Rigidbody>();
        if (projectile.GetComponentInChildren<Rigidbody>() == null)
        {
            rb = projectile.AddComponent<Rigidbody>();
        }
        rb.useGravity = currWeapon.useGravity;
        RaycastHit hit;
        Vector3 fwd = pv.GameCamera.transform.rotation * Vector3.forward;
        Ray ray = new Ray(pv.GameCamera.transform.position, fwd);

        if (Physics.Raycast(ray.origin, ray.direction, out hit, currWeapon.fireRange, currWeapon.hitLayer))
        {
            // The velocity points from the origin to where the camera's forward ray hits within
            // fireRange on hitLayer, or else to the point 40 units along that ray, at
            // projectileSpeed.
            rb.velocity = (hit.point - origin).normalized * currWeapon.projectileSpeed;
        }
        else
        {
            rb.velocity = ((pv.GameCamera.transform.position + (fwd * 40f)) - origin).normalized * currWeapon.projectileSpeed;
        }
    }

    /// <summary>
    /// Resolves a hit-scan shot with two rays. The aim ray uses the holder's aim modes in the order
    /// front, by click, middle of screen, with later enabled modes overriding; it finds what was
    /// hit and applies OnHit. The second ray starts at the muzzle, 0.2 to the right of the weapon
    /// reference, and heads toward the aim hit point to deliver the Hit message and effects.
    /// soldierController and weaponTransformReference must be set.
    /// </summary>
    public void CheckRaycastHit()
    {
        RaycastHit hit;
        RaycastHit bHit;
        Vector3 frontOrigin = Vector3.zero;
        Vector3 hitpos = Vector3.zero;
        Vector3 rayVect = Vector3.zero;
        Vector3 rayOrigin = Vector3.zero;
        Vector3 aimOrigin = Vector3.zero;
        Vector3 aimDirection = Vector3.zero;
        WelnerixEvent selectedenemy = null;
        Vector3 aimPoint = Vector3.zero;

        rayOrigin = currWeapon.weaponTransformReference.position + currWeapon.weaponTransformReference.right * 0.2f;
        
        if (soldierController.setting_TargetAtTheFront)
        {
            aimOrigin = base.transform.position;
            Ray frontRay = new Ray(base.transform.position, base.transform.rotation * Vector3.forward);
            aimDirection = frontRay.direction;
        }

        if (soldierController.setting_TargetByClick)
        {
            selectedenemy=(WelnerixEvent)soldierController.GetWelnerixInternalValues("FirstEnemy");
            
            if (selectedenemy)
            { 
                float height = 1.3f;
                if (selectedenemy.gameObject.GetComponent<CapsuleCollider>() != null)
                {
                    height = selectedenemy.gameObject.GetComponent<CapsuleCollider>().height*0.7f;
                }
                else if (selectedenemy.gameObject.GetComponent<BoxCollider>() != null)
                {
                    height =selectedenemy.gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.7f;
                }
                aimPoint = selectedenemy.gameObject.transform.position+new Vector3(0.0f, height, 0.0f);

                Vector3 ownerPosition = base.transform.position;
                aimDirection = aimPoint - ownerPosition;
                aimOrigin = ownerPosition;
            }
            else
            {
                aimOrigin =base.transform.position;
                Ray forwardRay = new Ray(base.transform.position, base.transform.rotation * Vector3.forward);
                aimDirection = forwardRay.direction;
            }


        }
        if (soldierController.setting_TargetInTheMiddleOfTheScreen)
        {
            // A shootTarget equal to Vector3.zero is treated as unset, and the camera ray is used,
            // starting 0.1 ahead of the camera.
            if (pv.shootTarget != Vector3.zero)
            {
                aimDirection = pv.shootTarget - base.transform.position;
                aimOrigin = base.transform.position;
            }
            else
            {
                Ray cameraRay = new Ray(pv.GameCamera.transform.position, pv.GameCamera.transform.rotation * Vector3.forward);
                aimDirection = cameraRay.direction;
                aimOrigin = cameraRay.origin + aimDirection * 0.1f;
            }
        }

        if (Physics.Raycast(aimOrigin, aimDirection, out hit, currWeapon.fireRange, currWeapon.hitLayer))
        {
            hitpos = (hit.point - rayOrigin).normalized;
            if (hit.collider.tag == "glass")
            {

                // Through glass, the aim ray continues from 0.05 past the hit point for the rest
                // of fireRange; the muzzle ray below reuses that second hit.
                frontOrigin = hit.point + (hitpos * .05f);
                if (Physics.Raycast(frontOrigin, aimDirection, out bHit, currWeapon.fireRange - hit.distance, currWeapon.hitLayer))
                {
                    rayVect = bHit.point - frontOrigin;
                }                
            }
			if (hit.collider.gameObject)
			{
			
				
				WelnerixSkill hitSkill = null; 
				
					// A weapon without an Owner applies no OnHit, though the muzzle ray below
					// still sends Hit. The last running skill of type 1 or 2 on the owner supplies
					// the OnSkillHitObject instructions.
					WelnerixEvent owner = (WelnerixEvent)GetWelnerixInternalValues("Owner");
					if (owner != null)
					{
						for (int a = 0; a < owner.runskills.Count; a++) {
						if ((owner.runskills[a].skill_type == 2) || (owner.runskills[a].skill_type == 1))
							{
								hitSkill = owner.runskills[a];
							}
						}
                        // The WelnerixEvent may sit on a parent of the collider that was hit.
                        WelnerixEvent hitObject = hit.collider.gameObject.GetComponent<WelnerixEvent>();
                        if (hitObject == null)
                        {
                            hitObject = hit.collider.gameObject.GetComponentInParent<WelnerixEvent>();
                        }
                        
						if ((hitObject)&&(hitObject != owner))
						{
							bool skilldone = false;
							// The victim records the weapon's owner as LastDetectHitObject before
							// its OnHit script runs.
							hitObject.SetWelnerixInternalValues("LastDetectHitObject",owner );
							if (hitSkill != null)
							{
							for (int n = 0; n < hitSkill.Events.Count; n++)
								{
										if (hitSkill.Events[n].Name == "OnSkillHitObject")
										{
									
											skilldone = true;
											hitObject.OnHit(hitSkill.Events[n].Instructions);
											break;
										}
									
								}
							}
								if (skilldone == false)
								{
									hitObject.OnHit(string.Empty);
								}
						}
                    

                }
               


            }
        }
        else
        {
            // On a miss, the muzzle ray goes along the weapon's forward axis.
            hitpos = currWeapon.weaponTransformReference.forward;
        }
        
        if (Physics.Raycast(rayOrigin, hitpos, out hit, currWeapon.fireRange, currWeapon.hitLayer))
        {
            // Hit is sent with DontRequireReceiver, so an object without a Hit method raises no
            // error. On this class, Hit turns it into OnHitMessage.
            hit.collider.gameObject.SendMessage("Hit", hit, SendMessageOptions.DontRequireReceiver);
            GenerateGraphicStuff(hit);
            if ((hit.collider.tag == "glass") && Physics.Raycast(frontOrigin, rayVect, out bHit, currWeapon.fireRange - hit.distance, currWeapon.hitLayer))
            {
                bHit.collider.gameObject.SendMessage("Hit", bHit, SendMessageOptions.DontRequireReceiver);
                GenerateGraphicStuff(bHit);
            }
        }
    }
    /// <summary>
    /// Applies the effects of one bullet hit: it pushes a rigidbody, places a particle effect
    /// chosen by surface tag, and adds a bullet mark.
    /// </summary>
    public void GenerateGraphicStuff(RaycastHit hit)
    {
        BulletMarks.HitType hitType = BulletMarks.HitType.METAL;
        Rigidbody rb = hit.collider.GetComponentInChildren<Rigidbody>();
        // The first Rigidbody among the collider's children, or else among its parent's, is made
        // non-kinematic unless it is on layer 10 or its name contains "door". It is then pushed
        // with pushPower along the line from the weapon to the collider.
        if ((rb == null) && (hit.collider.transform.parent != null))
        {
            rb = hit.collider.transform.parent.GetComponentInChildren<Rigidbody>();
        }
        if (rb != null)
        {
            if ((rb.gameObject.layer != 10) && (!rb.gameObject.name.ToLower().Contains("door")))
            {
                rb.isKinematic = false;
            }
            if (rb.isKinematic == false)
            {
                Vector3 pushDirection = hit.collider.transform.position - currWeapon.weaponTransformReference.position;
                rb.AddForceAtPosition(pushDirection.normalized * currWeapon.pushPower, hit.point, ForceMode.Impulse);

            }
        }
        GameObject decal;

        // The effect is placed 0.02 units behind the surface along its normal, with its up axis
        // turned to the normal.
        float BulletOffset = -0.02f;
        Vector3 rot = hit.normal;
        Vector3 effectPosition = hit.point + hit.normal * BulletOffset;
        if (currWeapon.shottingParticles != null)
        {
            currWeapon.shottingParticles.LookAt(effectPosition);
        }
        switch (hit.collider.tag)
        {

            case "wood":
                hitType = BulletMarks.HitType.WOOD;
                decal = Instantiate(currWeapon.woodParticle, effectPosition, Quaternion.FromToRotation(Vector3.up, rot));
                break;


            case "metal":
                hitType = BulletMarks.HitType.METAL;
                decal = Instantiate(currWeapon.metalParticle, effectPosition, Quaternion.FromToRotation(Vector3.up, rot));
                break;
            case "car":
                hitType = BulletMarks.HitType.METAL;
                decal = Instantiate(currWeapon.metalParticle, effectPosition, Quaternion.FromToRotation(Vector3.up, rot));
                break;


            case "concrete":
                hitType = BulletMarks.HitType.CONCRETE;
                decal = Instantiate(currWeapon.concreteParticle, effectPosition, Quaternion.FromToRotation(Vector3.up, rot));
                break;


            case "dirt":
                hitType = BulletMarks.HitType.CONCRETE;
                decal = Instantiate(currWeapon.sandParticle, effectPosition, Quaternion.FromToRotation(Vector3.up, rot));
                break;


            case "sand":
                hitType = BulletMarks.HitType.CONCRETE;
                decal = Instantiate(currWeapon.sandParticle, effectPosition, Quaternion.FromToRotation(Vector3.up, rot));
                break;


            case "water":
                decal = Instantiate(currWeapon.waterParticle, effectPosition, Quaternion.FromToRotation(Vector3.up, rot));
                break;
            // An untagged or unknown surface gets the sand effect and returns before the layer is
            // set or a mark is added. Water, and surfaces with no Renderer, get no mark either.
            default:
                hitType = BulletMarks.HitType.CONCRETE;
                decal = Instantiate(currWeapon.sandParticle, effectPosition, Quaternion.FromToRotation(Vector3.up, rot));
                return;
        }
        decal.layer = hit.collider.gameObject.layer;
        if (hit.collider.GetComponent<Renderer>() == null)
        {
            return;
        }
        // UpdateGun counts timerToCreateDecal down each frame, and it is reset to 0.02 here, which
        // limits marks to one per 0.02 s.
        if ((currWeapon.timerToCreateDecal < 0) && (hit.collider.tag != "water"))
        {
            decal = Instantiate(currWeapon.bulletMark, hit.point, Quaternion.FromToRotation(Vector3.forward, -hit.normal));
            BulletMarks bm = decal.GetComponent<BulletMarks>();
            bm.GenerateDecal(hitType, hit.collider.gameObject);
            currWeapon.timerToCreateDecal = 0.02f;
        }
    }
    /// <summary>
    /// fire follows the Fire1 button only when this object is the item its Player-tagged owner has
    /// in use for "shoot". Other weapons keep fire as Shoot or ShootStop set it.
    /// </summary>
    private void GetUserInputs()
    {
        WelnerixObjCommon pers = GetWelnerixInternalValues("Owner");
        if (pers == null) return;
        WelnerixEvent wep = pers.GetUseItem("shoot");
        if ((wep != null)&&(wep==this)&& (pers.gameObject.tag == "Player"))
        {
            fire = Input.GetButton("Fire1");
        }
    }
    /// <summary>
    /// Per-frame weapon logic for an item in use; objInUse is set by OnStartUse. soldierController
    /// follows the item's current Owner.
    /// </summary>
    protected void UpdateGun()
    {
        
        if (objInUse == false) return;
        // soldierController follows the current Owner; with no owner, the frame is skipped.
        if (soldierController != GetWelnerixInternalValues("Owner"))
        {
            soldierController = (WelnerixEvent)GetWelnerixInternalValues("Owner");
            if (soldierController == null) return;
        }
        // Nothing happens until OnEnableGun has prepared a weapon, through Shoot or SetWeaponType.
        if (enablegunstart == false) return;
        GetUserInputs();
        currWeapon.timerToCreateDecal -= Time.deltaTime;
        // Firing with an empty magazine outside a reload plays the out-of-ammo sound and cancels
        // the shot.
        if (fire && currWeapon.currentRounds == 0 && !reloading)
        {
            fire = false;
            PlayOutOfAmmoSound();
        }
        // While the holder's shooting flag is set, the burst count is refilled each frame, so it
        // only runs down while the flag is clear.
        if (soldierController.shooting)
        {
            currWeapon.cBurst = currWeapon.burstRate;
        }
        if (!fire)
        {
            OnDisableGun();
        }
        HandleReloading();
        if (fire) HandleShooting();

    }
    /// <summary>
    /// R starts a reload for a Player holder. During a reload the timer counts down; at zero, the
    /// magazine is refilled either from abstract clips or from the owner's resource named
    /// AmmoSymbol.
    /// </summary>
    public void HandleReloading()
    {
        if (soldierController.tag == "Player")
        {
            if (Input.GetKeyDown(KeyCode.R) && !reloading)
            {
                TryToReload();
            }
        }
        if (reloading)
        {
            currWeapon.reloadTimer -= Time.deltaTime;
            if (currWeapon.reloadTimer <= 0)
            {
                // Without an AmmoSymbol the weapon uses abstract clips. One clip is used up unless
                // unlimited is set, and the magazine is refilled to clipSize. With no clip left,
                // reloading stays set, as below when nothing could be loaded.
                if ((currWeapon.AmmoSymbol == string.Empty) && (currWeapon.unlimited || (currWeapon.totalClips > 0)))
                {
                    reloading = false;

                    if (!currWeapon.unlimited)
                    {
                        currWeapon.totalClips--;

                    }
                    currWeapon.currentRounds = currWeapon.clipSize;
                }
                // With AmmoSymbol set, the rounds the magazine lacks are taken from the owner's
                // resource, or all of it when it is short, and totalClips is recomputed, rounded
                // up. Example: clipSize 30 with 10 loaded and 50 held takes 20, leaving 30 loaded,
                // 30 held and one clip. With 0 held and 0 loaded, reloading stays set and is
                // retried each frame, so ammo gained later completes it. Without an Owner nothing
                // changes.
                if (currWeapon.AmmoSymbol != string.Empty)
                {
                    WelnerixEvent pers = (WelnerixEvent)GetWelnerixInternalValues("Owner");
                    if (pers)
                    { 
                        int Ammocoll= (int)pers.GetResource(currWeapon.AmmoSymbol);
                        if (Ammocoll >= (currWeapon.clipSize -currWeapon.currentRounds))
                        {
                            pers.ChangeResource(currWeapon.AmmoSymbol, -currWeapon.clipSize+ currWeapon.currentRounds);
                            Ammocoll = Ammocoll - currWeapon.clipSize + currWeapon.currentRounds;
                            currWeapon.currentRounds = currWeapon.clipSize;
                        }
                        else
                        {
                            pers.SetResource(currWeapon.AmmoSymbol, 0);
                            currWeapon.currentRounds = Ammocoll+currWeapon.currentRounds;
                            Ammocoll = 0;
                        }

                        currWeapon.totalClips = Ammocoll / currWeapon.clipSize;
                        if (Ammocoll % currWeapon.clipSize > 0)
                        {
                            currWeapon.totalClips++;
                        }
                        if (currWeapon.currentRounds > 0)
                        { reloading = false; }
                    }
                }
            }

        }

    }

    /// <summary>
    /// Reloads only when the magazine is not full and no reload is running.
    /// </summary>
    public void TryToReload()
    {
        if ((currWeapon.currentRounds < currWeapon.clipSize) && (reloading == false))
        {
            Reload();
        }
    }

    /// <summary>
    /// Starts the reload timer at reloadTime and fires OnReload on the weapon and on its owner.
    /// </summary>
    public void Reload()
    {
        PlayReloadSound();
        reloading = true;

        currWeapon.reloadTimer = currWeapon.reloadTime;
        WelnerixEvent owner = (WelnerixEvent)GetWelnerixInternalValues("Owner");
        CallEvent("OnReload");
        if (owner != null)
        {
            owner.CallEvent("OnReload");
        }
    }

    /// <summary>
    /// The sound methods need an AudioSource on this object.
    /// </summary>
    public void PlayOutOfAmmoSound()
    {
        GetComponent<AudioSource>().PlayOneShot(currWeapon.outOfAmmoSound, 1.5f);
    }

    public void PlayReloadSound()
    {
        GetComponent<AudioSource>().PlayOneShot(currWeapon.reloadSound, 1.5f);
    }

    public void PlayShootSound()
    {
        GetComponent<AudioSource>().PlayOneShot(currWeapon.shootSound);
    }
    /// <summary>
    /// Sets an Animator layer's weight by name. For FreeHands it also sets ItemTypeAnimation, to 1
    /// at weight 0 and to 0 otherwise.
    /// </summary>
    public void AnimSetLayerWeight(string name, float weight)
    {
        if (name== "FreeHands")
        {
            if (weight == 0)
            {
                ItemTypeAnimation = 1;
            }
            else {
                ItemTypeAnimation = 0;
            }
        }
        Animator animator = this.gameObject.GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetLayerWeight(animator.GetLayerIndex(name), weight);
        }
    }
    /// <summary>
    /// Gives -1 when there is no Animator.
    /// </summary>
    public float AnimGetLayerWeight(string name)
    {
        Animator animator = this.gameObject.GetComponent<Animator>();
        if (animator != null)
        {
            return animator.GetLayerWeight(animator.GetLayerIndex(name));
        }
        return -1;
    }


    /// <summary>
    /// Returns the first matching entry's quantity, or 0 when the symbol is not held.
    /// </summary>
    public float GetResource(string symbol)
    {
        for (int a = 0; a < Supplies.Count; a++)
        {
            if (Supplies[a].symbol == symbol)
            {
                return Supplies[a].quantity;
            }
        }
        return 0;
    }
    /// <summary>
    /// Sets every entry with this symbol; a symbol not held is not added.
    /// </summary>
    public void SetResource(string symbol,float q)
    {
        for (int a = 0; a < Supplies.Count; a++)
        {
            if (Supplies[a].symbol == symbol)
            {
                Supplies[a].quantity = q;
            }
        }
    }
    /// <summary>
    /// Adds q, which may be negative, to every entry with this symbol; nothing is created for a
    /// symbol not held.
    /// </summary>
    public void ChangeResource(string symbol, float q)
    {
        for (int a = 0; a < Supplies.Count; a++)
        {
            if (Supplies[a].symbol == symbol)
            { 
                Supplies[a].quantity = Supplies[a].quantity + q;
            }
        }
    }

    /// <summary>
    /// Reports ammo for item from this object's Supplies as [rounds loaded, full clips held
    /// (truncated), rounds held]. Example: clipSize 30 with 75 held gives [loaded, 2, 75]. All
    /// three are -1 without a current weapon or with a clip size of 0 or less.
    /// </summary>
    public float[] GetCurrentAmmo(WelnerixEvent item)
    {
        float[] res = new float[3];
        if ((item != null)&& (item.currWeapon!=null) && (item.currWeapon.clipSize > 0))
        {
            int Ammocoll = (int)GetResource(item.currWeapon.AmmoSymbol);
            res[0] = item.currWeapon.currentRounds;
            res[1] = Ammocoll / item.currWeapon.clipSize;
            res[2] = Ammocoll;
        }
        else
        {
            res[0] = -1;
            res[1] = -1;
            res[2] = -1;
        }
        return res;
    }
    /// <summary>
    /// Fires OnDestruct.
    /// </summary>
    public void Destruct()
    {
        
        CallEvent("OnDestruct");
    }

    /// <summary>
    /// Receives the Hit message that CheckRaycastHit sends, ignores the hit data and fires
    /// OnHitMessage.
    /// </summary>
    public void Hit(RaycastHit p_hit)
    {
        CallEvent("OnHitMessage");
    }
    /// <summary>
    /// True when the first thing a ray of at most 100 units on SeeMask hits is the target's own
    /// GameObject. The ray runs from 0.95 of this object's collider height toward 0.75 of the
    /// target's. Without a capsule or box collider the last computed height is kept, so this object
    /// reuses the target's value, or 1.3 when neither has one.
    /// </summary>
    public bool CheckSee(WelnerixEvent targetobj)
    {
        if (targetobj == null) return false;
        RaycastHit hit;
        Vector3 rayVect = Vector3.zero;
        Vector3 hitpos = Vector3.zero;
        Vector3 hitpos2 = Vector3.zero;
        float height = 1.3f;
        if (targetobj.gameObject.GetComponent<CapsuleCollider>() != null)
        {
            height = targetobj.gameObject.GetComponent<CapsuleCollider>().height * 0.75f;
        }
        else if (targetobj.gameObject.GetComponent<BoxCollider>() != null)
        {
            height = targetobj.gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.75f;
        }
        hitpos2 = targetobj.gameObject.transform.position + new Vector3(0.0f, height, 0.0f);
        if (gameObject.GetComponent<CapsuleCollider>() != null)
        {
            height = gameObject.GetComponent<CapsuleCollider>().height * 0.95f;
        }
        else if (gameObject.GetComponent<BoxCollider>() != null)
        {
            height = gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.95f;
        }
        Vector3 pos = this.transform.position + new Vector3(0.0f, height, 0.0f);
        hitpos = hitpos2 - pos;
        rayVect = pos;

        if (Physics.Raycast(rayVect, hitpos, out hit, 100.0f, SeeMask))
        {
            if (hit.transform.gameObject== targetobj.gameObject)
            {
                return true;
            }
            return false;
        }
        return false;
        
    }
        
    public enum FireType {RAYCAST,PHYSIC_PROJECTILE };
    /// <summary>
    /// FULL_AUTO has no case in HandleShooting, so, like SEMI_AUTO, it leaves the burst count
    /// alone.
    /// </summary>
    public enum FireMode { SEMI_AUTO , FULL_AUTO, BURST };
	 
	
		/// <summary>
		/// Set to 1 by PickUp and GoTo while they wait for contact, and back to 0 when contact
		/// happens.
		/// </summary>
		public volatile int actioninprogres;
    /// <summary>
    /// Skills between StartSkillAfter and DestroySkillAfter; CheckRaycastHit reads the owner's list
    /// to find hit instructions.
    /// </summary>
    public List<WelnerixSkill> runskills = new List<WelnerixSkill>(0);
    
        #region Weapon Methods and variables


       private volatile LineRenderer laserShotLine;
       private  volatile Light laserShotLight;

        /// <summary>
        /// Holder-side flag set by Shoot and cleared by ShootStart and ShootStop; UpdateGun reads
        /// it on the holder.
        /// </summary>
        public volatile bool shooting = false;
        /// <summary>
        /// True from Reload until the magazine gets rounds; HandleShooting does not fire in the
        /// meantime.
        /// </summary>
        public bool reloading = false;
        /// <summary>
        /// Gun-side trigger flag, raised by Shoot or by Fire1. It is cleared after each shot, by
        /// ShootStop, or when the magazine is empty.
        /// </summary>
        public bool fire = false;
        /// <summary>
        /// Holder of this gun, taken from Owner by UpdateGun; its aim settings drive
        /// CheckRaycastHit.
        /// </summary>
        public WelnerixEvent soldierController;
        /// <summary>
        /// Weapon mode in use, taken from weaponsTypes by SetWeaponType and OnEnableGun.
        /// </summary>
        public WelnerixWeapon currWeapon;
        /// <summary>
        /// True once OnEnableGun has prepared currWeapon; SetWeaponType clears it and enables the
        /// gun again to prepare a new type.
        /// </summary>
        public bool enablegunstart;
        /// <summary>
        /// Index into weaponsTypes; -1 means none is selected.
        /// </summary>
        public int currWeaponId = -1;
        /// <summary>
        /// Layers that CheckSee's ray can hit; -1 sets every bit, so all layers.
        /// </summary>
        public LayerMask SeeMask = -1;

    #endregion
    #region Welnerix methods
    /// <summary>
    /// Objects in trigger contact, one entry per enter. In 3D, owned objects are replaced by their
    /// owners.
    /// </summary>
    public List<GameObject> TriggerObjects = new List<GameObject>(0);
    /// <summary>
    /// Objects with a WelnerixEvent in contact, and in 3D only those not owned themselves.
    /// FindFirstEnemy, GetInteractive and SetVariableforLua read it.
    /// </summary>
    public List<WelnerixEvent> InteractObjects = new List<WelnerixEvent>(0);
    #endregion
}
}
