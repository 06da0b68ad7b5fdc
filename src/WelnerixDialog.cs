/*
 * Holds one dialogue as a graph of DialogElement nodes plus a list of typed, named variable slots,
 * and runs it. StartDialog picks the start node and calls Analyse. Analyse walks from node to node
 * through the exit links GetNodeOut follows, playing lines, running Lua scripts and choosing
 * branches, and ends the dialogue once the current node is null. DoStringC wraps a script with Lua
 * declarations of this dialogue's slots, shared objects and globals, then appends calls that write
 * each value back by index through the SaveLocalValue* methods. The Set* methods add or retype
 * slots by name, while the Get* methods read them by name and type.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Welnerix
{
    /// <summary>
    /// Clone gives a copy its own slot and node lists and a new dialog_symbol. o_element and starts
    /// are the state Analyse and StartDialog keep while a dialogue runs.
    /// </summary>
    [Serializable]
    public class WelnerixDialog : System.ICloneable
    {
        public string menu = string.Empty;
        public string dialog_name = string.Empty;
        /// <summary>
        /// Clone sets this to a fresh short value, so a copy does not share its original's symbol.
        /// </summary>
        public string dialog_symbol = string.Empty;
        public int active = 1;
        /// <summary>
        /// Typed variable slots. The type codes are 0 string, 1 WelnerixEvent, 2 float, 3
        /// GameObject, 4 Vector3, 5 Vector2, 6 bool, 7 AudioClip. Lookups match both the name and
        /// the type, so the same name stored under another type is not found.
        /// </summary>
        public List<EvNode> LocalValues = new List<EvNode>(0);
        /// <summary>
        /// Colour of this dialogue's line in the quest list that SaveLocalValueAsString builds in
        /// the HUD.
        /// </summary>
        public Color QuestMarkerColor = Color.blue;
        /// <summary>
        /// Nodes are found by element_id, not by list position, and GetDialogElement returns the
        /// first node with a given id.
        /// </summary>
        public List<DialogElement> elements = new List<DialogElement>(0);

        /// <summary>
        /// The node Analyse is at; null means the dialogue has ended, and Analyse treats it that
        /// way.
        /// </summary>
        public DialogElement o_element = null;
        /// <summary>
        /// Next id that CreateDialogElement hands out. It only grows here, so each node made there
        /// gets an id above those made before it.
        /// </summary>
        public int last_id;
        // Counts StartDialog calls, so Analyse sees a [dialog:x] line start this dialogue again.
        int starts;

        public AudioClip BackgroundClip = null;
        /// <summary>
        /// Editor view offset subtracted from a new node's position in CreateDialogElement.
        /// </summary>
        public float centerx;
        public float centery;

        /// <summary>
        /// Assigned WelnerixCommon.Instance by DoStringC; DoString and SaveLocalValueAsString read
        /// it, so DoStringC must have run first.
        /// </summary>
        public WelnerixCommon pv;

        #region Clone
        object System.ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// MemberwiseClone copies every field shallowly, so the slot and node lists are then
        /// rebuilt from per-item clones and edits to the copy leave the original alone. Reference
        /// fields such as pv and BackgroundClip stay shared, and o_element still points at a node
        /// in the original's list.
        /// </summary>
        public WelnerixDialog Clone()
        {
            WelnerixDialog dt = (WelnerixDialog)this.MemberwiseClone();

            dt.LocalValues = new List<EvNode>(0);
            for (int i = 0; i < LocalValues.Count; i++)
            {
                dt.LocalValues.Add(LocalValues[i].Clone());
            }

            dt.elements = new List<DialogElement>(0);
            for (int i = 0; i < elements.Count; i++)
            {
                dt.elements.Add(elements[i].Clone());
            }

            // A Guid in its default text form is 8-4-4-4-12 hex digits with hyphens. Characters 10
            // to 17 span the hyphen at index 13, so the symbol has the form xxx-xxxx.
            dt.dialog_symbol = Guid.NewGuid().ToString().Substring(10, 8);
            return dt;
        }
        #endregion

        /// <summary>
        /// A linear scan that returns the first slot whose name and type both match, or the empty
        /// string when none does. The typed getters below follow the same pattern and return null,
        /// zero, false or a zero vector when nothing matches.
        /// </summary>
        public string GetStringLocalValues(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname && LocalValues[i].type == (int)VariableTypeEvent.String)
                {
                    return LocalValues[i].s_value;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Called from generated Lua: DoStringC declares each WelnerixEvent slot as a Lua local
        /// filled by this call, because the object cannot be written as a literal. The GameObject,
        /// Vector3, Vector2, bool and AudioClip getters are used the same way.
        /// </summary>
        public WelnerixEvent GetWelnerixLocalValues(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname && LocalValues[i].type == (int)VariableTypeEvent.WelnerixEvent)
                {
                    return LocalValues[i].o_value;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns 0 both for a slot holding 0 and for a missing slot, so a caller cannot tell the
        /// two apart.
        /// </summary>
        public float GetFloatLocalValues(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname && LocalValues[i].type == (int)VariableTypeEvent.Float)
                {
                    return LocalValues[i].f_value;
                }
            }
            return 0;
        }
        public GameObject GetGOLocalValues(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname && LocalValues[i].type == (int)VariableTypeEvent.GameObject)
                {
                    return LocalValues[i].go_value;
                }
            }
            return null;
        }
        public Vector3 GetVector3LocalValues(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname && LocalValues[i].type == (int)VariableTypeEvent.Vector3)
                {
                    return LocalValues[i].v3_value;
                }
            }
            return Vector3.zero;
        }

        public Vector2 GetVector2LocalValues(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname && LocalValues[i].type == (int)VariableTypeEvent.Vector2)
                {
                    return LocalValues[i].v2_value;
                }
            }
            return Vector2.zero;
        }

        public bool GetBoolLocalValues(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname && LocalValues[i].type == (int)VariableTypeEvent.Bool)
                {
                    return LocalValues[i].b_value;
                }
            }
            return false;
        }

        public AudioClip GetACLocalValues(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname && LocalValues[i].type == (int)VariableTypeEvent.AudioClip)
                {
                    return LocalValues[i].audio_value;
                }
            }
            return null;
        }

        /// <summary>
        /// Escapes text so it can sit between single quotes in Lua source. Backslashes are doubled
        /// first; done later, that step would also double the backslashes the other replacements
        /// add. Example: it's becomes it\'s, and a real line break becomes the two characters \n.
        /// Null gives an empty string, so the slot becomes ''.
        /// </summary>
        internal static string LuaQuote(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        /// <summary>
        /// Runs a script with the dialogue's variables in scope. Each declaration goes in front of
        /// source, so the last one handled ends up first: slots [a string 'hi', b float 2] yield
        /// local CurrDialog=..., local b=2, local a='hi', then the script. tmp collects one
        /// save-back call per named entry and is appended after the script, so values the script
        /// changed are stored again. With coroutine true the text is the body of a Lua coroutine,
        /// so a coroutine.yield in the script holds back the save-back calls until the coroutine is
        /// resumed.
        /// </summary>
        public void DoStringC(string source, bool coroutine = true)
        {
            
            pv = WelnerixCommon.Instance;
            // Starts with a line break so the first save-back call is not joined to the script's
            // last line.
            string tmp = "\n";
            for (int i = 0; i < LocalValues.Count; i++)
            {
                // Slots with an empty name get neither a declaration nor a save-back call. i still
                // counts them, so the indices passed back keep matching LocalValues positions.
                if (LocalValues[i].varname.Length > 0)
                {
                    if (LocalValues[i].type == (int)VariableTypeEvent.String)
                    {
                        // Strings are embedded as quoted literals through LuaQuote. Floats are
                        // also written as literals, while the object and vector types are fetched
                        // back from this dialogue by name when the script runs.
                        source = "local " + LocalValues[i].varname + "='" + LuaQuote(LocalValues[i].s_value) + "'\n" + source;
                    }
                    else if (LocalValues[i].type == (int)VariableTypeEvent.WelnerixEvent)
                    {
                        source = "local " + LocalValues[i].varname + "=CurrDialog:GetWelnerixLocalValues('" + LocalValues[i].varname + "')\n" + source;
                    }
                    else if (LocalValues[i].type == (int)VariableTypeEvent.Float)
                    {
                        // The float is written as Lua reads it, whatever the culture.
                        source = "local " + LocalValues[i].varname + "=" + LocalValues[i].f_value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\n" + source;
                    }
                    else if (LocalValues[i].type == (int)VariableTypeEvent.GameObject)
                    {
                        source = "local " + LocalValues[i].varname + "=CurrDialog:GetGOLocalValues('" + LocalValues[i].varname + "')\n" + source;
                    }
                    else if (LocalValues[i].type == (int)VariableTypeEvent.Vector3)
                    {
                        source = "local " + LocalValues[i].varname + "=CurrDialog:GetVector3LocalValues('" + LocalValues[i].varname + "')\n" + source;
                    }
                    else if (LocalValues[i].type == (int)VariableTypeEvent.Vector2)
                    {
                        source = "local " + LocalValues[i].varname + "=CurrDialog:GetVector2LocalValues('" + LocalValues[i].varname + "')\n" + source;
                    }
                    else if (LocalValues[i].type == (int)VariableTypeEvent.Bool)
                    {
                        source = "local " + LocalValues[i].varname + "=CurrDialog:GetBoolLocalValues('" + LocalValues[i].varname + "')\n" + source;
                    }
                    else if (LocalValues[i].type == (int)VariableTypeEvent.AudioClip)
                    {
                        source = "local " + LocalValues[i].varname + "=CurrDialog:GetACLocalValues('" + LocalValues[i].varname + "')\n" + source;
                    }
                    // The index i lets the save-back write straight to slot i, and pv.TypeToName
                    // completes the method name for the slot's type. The argument is the Lua
                    // local's value after the script has run.
                    tmp += "CurrDialog:SaveLocalValue" + pv.TypeToName(LocalValues[i].type) + "(" + i + ",'" + LocalValues[i].varname + "'," + LocalValues[i].varname + ")\n";
                }
            }
            // Prepended after the slot declarations, so it sits above them; they call
            // CurrDialog:..., so it must be declared first.
            source = "local CurrDialog=App:GetCurrDialog()\n" + source;

            // Shared objects from ObjectsForLua are declared above CurrDialog. Only String,
            // WelnerixEvent, GameObject and Float entries get a declaration here.
            for (int i = 0; i < pv.ObjectsForLua.WelnerixForLua.Count; i++)
            {
                if (pv.ObjectsForLua.WelnerixForLua[i].varname.Length > 0)
                {
                    if (pv.ObjectsForLua.WelnerixForLua[i].type == (int)VariableTypeEvent.String)
                    {
                        source = "local " + pv.ObjectsForLua.WelnerixForLua[i].varname + "='" + LuaQuote(pv.ObjectsForLua.WelnerixForLua[i].s_value) + "'\n" + source;
                    }
                    else if (pv.ObjectsForLua.WelnerixForLua[i].type == (int)VariableTypeEvent.WelnerixEvent)
                    {
                        source = "local " + pv.ObjectsForLua.WelnerixForLua[i].varname + "=App:GetWelnerixForLua('" + pv.ObjectsForLua.WelnerixForLua[i].varname + "')\n" + source;
                    }
                    else if (pv.ObjectsForLua.WelnerixForLua[i].type == (int)VariableTypeEvent.GameObject)
                    {
                        source = "local " + pv.ObjectsForLua.WelnerixForLua[i].varname + "=App:GetGOForLua('" + pv.ObjectsForLua.WelnerixForLua[i].varname + "')\n" + source;
                    }
                    else if (pv.ObjectsForLua.WelnerixForLua[i].type == (int)VariableTypeEvent.Float)
                    {
                        // For shared Float values the raw s_value text becomes the right-hand
                        // side of the assignment as is, without quoting.
                        source = "local " + pv.ObjectsForLua.WelnerixForLua[i].varname + "=" + pv.ObjectsForLua.WelnerixForLua[i].s_value + "\n" + source;
                    }

                    // Shared objects are written back through App, by their index in
                    // WelnerixForLua.
                    tmp += "App:SaveWelnerixForLua" + pv.TypeToName(pv.ObjectsForLua.WelnerixForLua[i].type) + "(" + i + ",'" + pv.ObjectsForLua.WelnerixForLua[i].varname + "'," + pv.ObjectsForLua.WelnerixForLua[i].varname + ")\n";
                }
            }

            // Globals are assigned without local, so they become Lua globals, and they end up at
            // the very top of the text.
            for (int i = 0; i < pv.GlobalValues.Count; i++)
            {
                if (pv.GlobalValues[i].varname.Length > 0)
                {
                    if (pv.GlobalValues[i].type == (int)VariableTypeEvent.String)
                    {
                        source = string.Empty + pv.GlobalValues[i].varname + "='" + LuaQuote(pv.GlobalValues[i].s_value) + "'\n" + source;
                    }
                    else if (pv.GlobalValues[i].type == (int)VariableTypeEvent.WelnerixEvent)
                    {
                        source = string.Empty + pv.GlobalValues[i].varname + "=App:GetWelnerixGlobalValues('" + pv.GlobalValues[i].varname + "')\n" + source;
                    }
                    else if (pv.GlobalValues[i].type == (int)VariableTypeEvent.Float)
                    {
                        source = string.Empty + pv.GlobalValues[i].varname + "=" + pv.GlobalValues[i].f_value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "\n" + source;
                    }
                    else if (pv.GlobalValues[i].type == (int)VariableTypeEvent.GameObject)
                    {
                        source = string.Empty + pv.GlobalValues[i].varname + "=App:GetGOGlobalValues('" + pv.GlobalValues[i].varname + "')\n" + source;
                    }
                    else if (pv.GlobalValues[i].type == (int)VariableTypeEvent.Vector3)
                    {
                        source = string.Empty + pv.GlobalValues[i].varname + "=App:GetVector3GlobalValues('" + pv.GlobalValues[i].varname + "')\n" + source;
                    }
                    else if (pv.GlobalValues[i].type == (int)VariableTypeEvent.Vector2)
                    {
                        source = string.Empty + pv.GlobalValues[i].varname + "=App:GetVector2GlobalValues('" + pv.GlobalValues[i].varname + "')\n" + source;
                    }
                    else if (pv.GlobalValues[i].type == (int)VariableTypeEvent.Bool)
                    {
                        source = string.Empty + pv.GlobalValues[i].varname + "=App:GetBoolGlobalValues('" + pv.GlobalValues[i].varname + "')\n" + source;
                    }
                    else if (pv.GlobalValues[i].type == (int)VariableTypeEvent.AudioClip)
                    {
                        source = string.Empty + pv.GlobalValues[i].varname + "=App:GetACGlobalValues('" + pv.GlobalValues[i].varname + "')\n" + source;
                    }
                    // Globals are written back by their index in pv.GlobalValues.
                    tmp += "App:SaveGlobalValue" + pv.TypeToName(pv.GlobalValues[i].type) + "(" + i + ",'" + pv.GlobalValues[i].varname + "'," + pv.GlobalValues[i].varname + ")\n";
                }
            }
            // Without the coroutine wrapper the script runs straight through, so its save-back
            // lines have run by the time DoString returns. Analyse relies on this before it tests
            // conditions.
            if (coroutine)
            {
                source = @" 
		function mainfuncDial ()
			--coroutine.yield()
			" + source + tmp + @"
			end 
			coDial=coroutine.create(mainfuncDial)
			coroutine.resume(coDial)
			";
            }
            else
            {
                source = @" 
			" + source + tmp + @"
			";
            }
            // The returned enumerator is ignored, and the Lua runs during this call.
            DoString(source);
        }
        /// <summary>
        /// Execute the lua script
        /// </summary>
        /// <param name="source">Script text.</param>
        public IEnumerator DoString(string source)
        {
            // The method has no yield, so it is not an iterator: the Lua text runs during the call
            // itself and the empty enumerator returned has nothing to step through. An empty
            // source is skipped.
            if (source != string.Empty)
            {
               pv.env.DoString(source);               
            }
            return new object[] { }.GetEnumerator();

        }

        /// <summary>
        /// Returns the first node with this id, or null. GetNodeOut passes a null on, and Analyse
        /// treats it as the end.
        /// </summary>
        public DialogElement GetDialogElement(int ind)
        {
            foreach (DialogElement o in elements)
            {
                if (o.element_id == ind)
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// The foreach keeps the last node marked StartNode when several are. With none marked, the
        /// node with id 0 is used, and with neither o_element stays null and Analyse ends the
        /// dialogue at once.
        /// </summary>
        public void StartDialog()
        {
            starts++;
            // Cleared so a line still flagged as playing does not make Analyse return at once for
            // this new start.
            WelnerixCommon.Instance.talking =0;
            o_element = null;
            foreach (DialogElement o in elements)
            {
                if (o.StartNode)
                {
                    o_element = o;
                }
            }

            if (o_element == null)
            {
                o_element = GetDialogElement(0);
            }

            Analyse();
        }

        /// <summary>
        /// Steps through nodes until one waits for the player or for a playing line, recursing once
        /// per node passed; every return path gives true. The talking flag holds the walk while a
        /// line plays. A Curr_Dialog that is no longer this dialogue stops this graph, and a null
        /// node ends the dialogue.
        /// </summary>
        public bool Analyse()
        {
            // A null node ends the dialogue: the talking flag is cleared, background audio stops,
            // the dialogue camera and its TempCam are switched off, and the game camera comes back
            // on.
            if (o_element == null)
            {
                WelnerixCommon.Instance.talkingDialog = 0;
                if(WelnerixCommon.Instance.BackgroundAudioSource!=null) WelnerixCommon.Instance.BackgroundAudioSource.Stop();
                if (WelnerixCommon.Instance.CameraObject != null)
                {
                    WelnerixCommon.Instance.CameraObject.gameObject.SetActive(false);

                    if (WelnerixCommon.Instance.CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null)
                    {
                        if (WelnerixCommon.Instance.CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam != null)
                        {
                            WelnerixCommon.Instance.CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam.gameObject.SetActive(false);
                        }
                        
                    }
                    
                }
                WelnerixCommon.Instance.GameCamera.gameObject.SetActive(true);
               
                return true;
            }
            else
            {
                 // Set on every step, so the flag stays on while the walk is in progress.
                 WelnerixCommon.Instance.talkingDialog = 1;
            }

            // o_element is left as it is, so a later Analyse call resumes from the same node.
            if (WelnerixCommon.Instance.talking == 1)
            {
                return true;
            }

            if (o_element.podrodzaj == 0)
            {
                int start = starts;
                WelnerixCommon.Instance.playvoicetxt(o_element.conversationtxt);
                // A [dialog:x] line that started this dialogue again leaves its new start to run on
                // alone; this graph stops here.
                if (starts != start)
                {
                    return true;
                }

                // Kinds 0 and 1 always follow exit 0. With no link on that exit the dialogue ends:
                // after a script at once, after a line at its [exit.
                o_element = GetNodeOut(o_element, 0);
                }
            else if(o_element.podrodzaj == 1)
            {
                // Script node: its instructions run with the coroutine wrapper, and the walk moves
                // on at once.
                DoStringC(o_element.u_node.Instructions); 

                o_element = GetNodeOut(o_element, 0);
               
            }
            else if (o_element.podrodzaj == 2)
            {
                // Choice node: it goes to Alternatives, and the walk stops without moving
                // o_element.
                WelnerixCommon.Instance.Alternatives(o_element);
                return true;
            }
            else if (o_element.podrodzaj == 3)
            {
                // Condition node, form 0: the instructions are a single condition tested by
                // implif, which picks alternative 0 when true and 1 when false.
                if(o_element.indexFn==0)
                {
                    if (WelnerixCommon.Instance.implif(o_element.u_node.Instructions))
                    {
                        WelnerixCommon.Instance.ChoiceAlternative(0);
                    }
                    else
                    {
                        WelnerixCommon.Instance.ChoiceAlternative(1);
                    }
                    return true;
                }
                else
                {
                    // Other forms run the instructions first without the coroutine wrapper, so the
                    // variables they set are saved before the conditions are tested in order. The
                    // first condition that is true or empty wins.
                    DoStringC(o_element.u_node.Instructions, false);
                    for (int i = 0; i < o_element.alternatives.Count; i++)
                    {
                        if (o_element.conditions[i] != string.Empty)
                        {
                            if (WelnerixCommon.Instance.implif(o_element.conditions[i]))
                            {
                                WelnerixCommon.Instance.ChoiceAlternative(i);
                                return true;
                            }
                        }
                        else
                        {
                            // An empty condition is always true, as on choice nodes.
                            WelnerixCommon.Instance.ChoiceAlternative(i);
                            return true;
                        }

                    }
                    // No condition is true: the dialogue ends.
                    o_element = null;
                }
            }
            else
            {
                // A node of an unknown kind ends the dialogue.
                o_element = null;
            }

            // A line still playing ends the dialogue at its [exit, and a dialogue that has taken
            // over (a [dialog:x] line) goes on alone. Otherwise a null node ends it now.
            if ((o_element == null && WelnerixCommon.Instance.talking == 1) || WelnerixCommon.Instance.Curr_Dialog != this)
            {
                return true;
            }
            else
            {
                // Recursion, not a loop: each line or script node passed adds a call frame, and a
                // null o_element here reaches the end branch on the next call.
                return Analyse();
            }
        }

        /// <summary>
        /// The new node gets id last_id, which then rises by one, and a 190 by 70 box; the width of
        /// 70 set first is overridden. Its position is stored relative to centerx and centery, so a
        /// click at (300, 200) with a center of (100, 50) gives (200, 150). The local o_element
        /// hides the field, so the current node is untouched.
        /// </summary>
        public void CreateDialogElement(Vector2 p)
        {
            DialogElement o_element = new DialogElement();
            o_element.element_id = last_id++;
            o_element.l_inout = new List<NodeInOut>();
            Rect re = new Rect(p.x, p.y, 70f, 70f);
            re.width = 190f;

            o_element.ed_pos = re;
            o_element.ed_pos.x -= centerx;
            o_element.ed_pos.y -= centery;
            elements.Add(o_element);
        }

        /// <summary>
        /// Write-back from Lua by slot index. varname is not used, an index past the end is
        /// ignored, the slot's type is overwritten along with its value, and the result is always
        /// 1. The other overloads and the SaveLocalValueAs* methods follow the same rule.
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
        /// Does the same write-back as the other SaveLocalValueAs* methods, and also rebuilds the
        /// HUD quest list when the name is QuestInfo and something is selected.
        /// </summary>
        public int SaveLocalValueAsString(int i, string varname, string value)
        {
            if (LocalValues.Count > i)
            {
                LocalValues[i].type = (int)VariableTypeEvent.String;
                LocalValues[i].s_value = value;
            }
            
            // pv.Selected[0] is tested through Unity's object-to-bool conversion, which is true
            // while the object exists.
            if (varname == "QuestInfo" && pv.Selected[0])
            {
                GameObject quest = GameObject.Find("/Welnerix/WelnerixHUDPOIUI");
                if (quest != null)
                {
                    // Only the first child named QuestInfo is rebuilt, because the break below
                    // ends the search.
                    foreach (Transform t in quest.gameObject.transform)
                    {
                        GameObject c = t.gameObject;
                        if (t.gameObject.name == "QuestInfo")
                        {
                            GameObject questnr = null;
                            c = t.gameObject;
                            // Every child except the questnr template is destroyed; the template
                            // is kept to copy from. Unity carries out Destroy after the current
                            // update, not at the call.
                            foreach (Transform t2 in t)
                            {
                                if (t2.gameObject.name == "questnr")
                                {
                                    questnr = t2.gameObject;
                                }
                                else
                                {
                                    UnityEngine.Object.Destroy(t2.gameObject);
                                }
                            }
                            if (questnr != null)
                            {
                                // One template copy is made per quest of the selected object, each
                                // showing that quest's QuestInfo slot in its marker colour. This
                                // dialogue's slot was written above, so its new text already shows
                                // if it is among the quests.
                                WelnerixEvent p = pv.Selected[0].GetComponent<WelnerixEvent>();
                                foreach (Welnerix.WelnerixDialog dial in p.Quests)
                                {
                                    GameObject info = UnityEngine.Object.Instantiate(questnr.gameObject);
                                    info.transform.SetParent(c.transform);
                                    info.GetComponent<Text>().text = dial.GetStringLocalValues("QuestInfo");
                                    info.GetComponent<Text>().color = dial.QuestMarkerColor;
                                    info.SetActive(true);
                                }
                            }
                            break;
                        }
                    }
                }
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
        /// Matches on name only, unlike the getters, so an existing slot of another type is retyped
        /// and keeps its index. Example: slot x holds a string; after SetLocalValueAsFloat on x
        /// with 3, it is a float slot and GetStringLocalValues on x returns empty. A missing name
        /// gets a new slot at the end. The index is returned either way, and the other
        /// SetLocalValueAs* methods do the same.
        /// </summary>
        public int SetLocalValueAsString(string varname, string value)
        {
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].type = (int)VariableTypeEvent.String;
                    LocalValues[i].s_value = value;
                    return i;
                }
            }

            LocalValues.Add(new EvNode());
            int ind = LocalValues.Count - 1;
            LocalValues[ind].varname = varname;
            LocalValues[ind].type = (int)VariableTypeEvent.String;
            LocalValues[ind].s_value = value;
            return ind;
        }

        public int SetLocalValueAsWelnerixEvent(string varname, WelnerixEvent value)
        {
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].type = (int)VariableTypeEvent.WelnerixEvent;
                    LocalValues[i].o_value = value;
                    return i;
                }
            }

            LocalValues.Add(new EvNode());
            int ind = LocalValues.Count - 1;
            LocalValues[ind].varname = varname;
            LocalValues[ind].type = (int)VariableTypeEvent.WelnerixEvent;
            LocalValues[ind].o_value = value;
            return ind;
        }

        public int SetLocalValueAsFloat(string varname, float value)
        {
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].type = (int)VariableTypeEvent.Float;
                    LocalValues[i].f_value = value;
                    return i;
                }
            }

            LocalValues.Add(new EvNode());
            int ind = LocalValues.Count - 1;
            LocalValues[ind].varname = varname;
            LocalValues[ind].type = (int)VariableTypeEvent.Float;
            LocalValues[ind].f_value = value;
            return ind;
        }

        public int SetLocalValueAsGameObject(string varname, GameObject value)
        {
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].type = (int)VariableTypeEvent.GameObject;
                    LocalValues[i].go_value = value;
                    return i;
                }
            }

            LocalValues.Add(new EvNode());
            int ind = LocalValues.Count - 1;
            LocalValues[ind].varname = varname;
            LocalValues[ind].type = (int)VariableTypeEvent.GameObject;
            LocalValues[ind].go_value = value;
            return ind;
        }
        public int SetLocalValueAsVector3(string varname, Vector3 value)
        {
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].type = (int)VariableTypeEvent.Vector3;
                    LocalValues[i].v3_value = value;
                    return i;
                }
            }

            LocalValues.Add(new EvNode());
            int ind = LocalValues.Count - 1;
            LocalValues[ind].varname = varname;
            LocalValues[ind].type = (int)VariableTypeEvent.Vector3;
            LocalValues[ind].v3_value = value;
            return ind;
        }

        public int SetLocalValueAsVector2(string varname, Vector2 value)
        {
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].type = (int)VariableTypeEvent.Vector2;
                    LocalValues[i].v2_value = value;
                    return i;
                }
            }

            LocalValues.Add(new EvNode());
            int ind = LocalValues.Count - 1;
            LocalValues[ind].varname = varname;
            LocalValues[ind].type = (int)VariableTypeEvent.Vector2;
            LocalValues[ind].v2_value = value;
            return ind;
        }

        public int SetLocalValueAsBool(string varname, bool value)
        {
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].type = (int)VariableTypeEvent.Bool;
                    LocalValues[i].b_value = value;
                    return i;
                }
            }

            LocalValues.Add(new EvNode());
            int ind = LocalValues.Count - 1;
            LocalValues[ind].varname = varname;
            LocalValues[ind].type = (int)VariableTypeEvent.Bool;
            LocalValues[ind].b_value = value;
            return ind;
        }

        public int SetLocalValueAsAudioClip(string varname, AudioClip value)
        {
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].type = (int)VariableTypeEvent.AudioClip;
                    LocalValues[i].audio_value = value;
                    return i;
                }
            }

            LocalValues.Add(new EvNode());
            int ind = LocalValues.Count - 1;
            LocalValues[ind].varname = varname;
            LocalValues[ind].type = (int)VariableTypeEvent.AudioClip;
            LocalValues[ind].audio_value = value;
            return ind;
        }
        /// <summary>
        /// Follows the first link whose node_out equals the exit number to the node whose id is
        /// that link's node_in. No links, no link on that exit, or no node with that id all give
        /// null, which ends the dialogue in Analyse.
        /// </summary>
        public DialogElement GetNodeOut(DialogElement element, int exit)
        {
            if (element.l_inout.Count == 0)
            {
                return null;
            }

            NodeInOut no_out = null;
            foreach (NodeInOut no in element.l_inout)
            {
                if (no.node_out == exit)
                {
                    no_out = no;
                    break;
                }
            }

            if (no_out != null)
            {
                return GetDialogElement(no_out.node_in);
            }

            return null;
        }
        /// <summary>
        /// Matches on name only and reads last_bool of the first such slot; a missing name gives
        /// false. This flag is kept apart from the slot's typed value.
        /// </summary>
        public bool GetDoneQuestValue(string varname)
        {

            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    return LocalValues[i].last_bool;
                }
            }
            return false;
        }
        /// <summary>
        /// Every slot with this name is updated, while the getter returns only the first match. With
        /// no slot of this name a new one is added.
        /// </summary>
        public void SetDoneQuestValue(string varname, bool v)
        {
            bool found = false;
            for (int i = 0; i < LocalValues.Count; i++)
            {
                if (LocalValues[i].varname == varname)
                {
                    LocalValues[i].last_bool = v;
                    found = true;
                }
            }
            if (!found)
            {
                LocalValues.Add(new EvNode());
                LocalValues[LocalValues.Count - 1].varname = varname;
                LocalValues[LocalValues.Count - 1].last_bool = v;
            }
        }
    }
}
