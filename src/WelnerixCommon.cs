/*
 * A scene-wide MonoBehaviour, reached through the static Instance, that sorts left clicks and
 * raycasts them into the world to send OnClick or SetTarget. It also switches the selected
 * character between shoot and normal modes on the right mouse button, and steps Lua coroutines
 * kept in one shared Lua state. Awake sets Instance, copies the database asset, hides the subtitle
 * and loads the Lua chunks. Update handles clicks, while LateUpdate does auto-aim, cursor state,
 * the Lua resume script and marker particles. Dialogue text goes through playvoicetxt, which turns
 * each script line into a LineParameters step, and dSpeak, which plays one step per coroutine,
 * chains to the next and hands control back to the current dialogue at the exit step. Choice
 * buttons are filled by Alternatives and lead back through NextAction and ChoiceAlternative, and
 * translation, spawning, trading, inventory forwarding and HUD text helpers complete the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LuaInterface;
using Welnerix;
using UnityEngine.EventSystems;

namespace Welnerix
{
    /// <summary>
    /// Other components reach this class through Instance, so most state is public and shared. Many
    /// members assume Selected holds an element and that GameCamera, TextObject and the Lua state
    /// are set up by Start and Awake before use.
    /// </summary>
    public class WelnerixCommon : MonoBehaviour
    {
        /// <summary>
        /// Language tables that dTtranslate searches as plain text. ChoiceLanguage picks which
        /// entry's textfile is read.
        /// </summary>
        public List<FileNode> LanguageFile = new List<FileNode>();
        /// <summary>
        /// Index into LanguageFile. The value -1 turns translation off, so dTtranslate returns its
        /// input unchanged. dChangeLang only accepts indices below LanguageFile.Count.
        /// </summary>
        public int ChoiceLanguage = -1;
        public List<EvNode> GlobalValues = new List<EvNode>();
        /// <summary>
        /// Awake calls Physics2D.IgnoreLayerCollision once for each entry's layer pair i1 and i2.
        /// Collisions are ignored when b1 is false and enabled when it is true. This class does not
        /// apply entries added after Awake.
        /// </summary>
        public List<EvData> LayerValues = new List<EvData>();
        /// <summary>
        /// Set to 1 by dSpeak while a line script is playing. Set back to 0 at the exit step or
        /// when the step list runs out. While it is 0, the next dSpeak start resets the extra delay
        /// wait.
        /// </summary>
        public int talking;
        /// <summary>
        /// Update raycasts world clicks only while this is 0.
        /// </summary>
        public int talkingDialog;
        /// <summary>
        /// These three flags are read by SetMobile when it toggles the mobile joystick and the two
        /// touchpads.
        /// </summary>
        public bool setting_ShowMobileJoystick = true;
        public bool setting_ShowTouchpadLook = true;
        public bool setting_ShowTouchpadTurn = true;

        /// <summary>
        /// Set by autocamera steps in dSpeak. DoCamera moves the dialogue camera to each new
        /// speaker only while this is above 0.
        /// </summary>
        public int autocamera;
        /// <summary>
        /// Searched by Dialog(name), which matches either dialog_symbol or dialog_name.
        /// </summary>
        public List<WelnerixDialog> Dialogs = new List<WelnerixDialog>(0);

        /// <summary>
        /// Speaker shortcuts for line scripts. playvoicetxt matches a line's head against varname
        /// to find the speaker in o_value. anim and camera steps look objects up by the same
        /// varname. dSpeak clears each entry's last_type before every step.
        /// </summary>
        public List<EvNode> ShortcutsInDialogs = new List<EvNode>(0);
        /// <summary>
        /// When true, speech clips are loaded for timing but not played. The snapshot in startmute
        /// is restored at the exit step.
        /// </summary>
        public bool mute;
        public bool startmute;
        public bool ConsoleUntranslatedText;
        public bool SaveUntranslatedText;

        /// <summary>
        /// playvoicetxt places CameraObject relative to AnimObjects[0] before parsing, when the
        /// list has an entry and CameraObject is set.
        /// </summary>
        public List<GameObject> AnimObjects;
        /// <summary>
        /// Selected[0] is treated as the controlled character. AddClicked, the auto-target loop,
        /// Update and RunObjectClickAction index it without checking Count, so the list must hold
        /// at least one element. That element may be null only where the code tests for null.
        /// </summary>
        public List<GameObject> Selected;
        /// <summary>
        /// Filled by AddClicked. Option 0 replaces the list and any other option appends to it.
        /// </summary>
        public List<GameObject> Clicked;
        /// <summary>
        /// Particle prefab that LateUpdate instantiates over each unowned item and person when
        /// ShowImhere is raised.
        /// </summary>
        public ParticleSystem ImHere;
        /// <summary>
        /// Dialogue camera. DoCamera and camera steps activate it and move it near a speaker, and
        /// its transform must have a parent.
        /// </summary>
        public Camera CameraObject;
        /// <summary>
        /// Player camera used for every click and auto-target ray. Start falls back to Camera.main
        /// when it is unset.
        /// </summary>
        public Camera GameCamera;
        /// <summary>
        /// Choice buttons. Each needs a Button component and a child named Text. Alternatives fills
        /// them in order, and only the first four get click listeners. Start and NextAction hide
        /// them all. EndConversation also hides them but does not skip null entries.
        /// </summary>
        public List<GameObject> AlternativeObjects = new List<GameObject>(0);
        /// <summary>
        /// When true, any left press whose ray misses ExcludeMask but hits ActiveOnMask moves this
        /// object to the hit point and sends SetTarget to Selected[0]. Update does not look at the
        /// double-click state here.
        /// </summary>
        public bool setting_SetDestinationByDoubleClick = false;
        /// <summary>
        /// Enables the screen-centre probe in LateUpdate that fills shootTarget.
        /// </summary>
        public bool setting_AutoTarget;
        public bool setting_TurnWithMouse;
        public Color FirstPersonTextColor = Color.white;
        public Color SecondPersonTextColor = Color.yellow;
        public Color AngryPersonTextColor = Color.red;
        /// <summary>
        /// Shared subtitle object with a Text component. It is used for lines whose speaker has no
        /// TextObject of its own, and for lines with no speaker.
        /// </summary>
        public GameObject TextObject;
        public GameObject MenuForObject;
        public GameObject MenuForAction;
        public GameObject MenuForFight;
        public GameObject ActionForObject;
        /// <summary>
        /// Update sets this to true on each left-press frame while the cursor is shown, before any
        /// world raycast.
        /// </summary>
        public bool wasclick;
        /// <summary>
        /// Exposed to Lua as the global App by StartLua.
        /// </summary>
        public WelnerixObjectsContainer ObjectsForLua = new WelnerixObjectsContainer();
        public bool ismobile;
        public Guid LastGuid;

        /// <summary>
        /// Layers treated as walkable destinations. 3D hits on them move this object, and 2D hits
        /// on them send SetTarget.
        /// </summary>
        public LayerMask ActiveOnMask;
        /// <summary>
        /// Layers of clickable objects. A 3D or 2D hit on them sends OnClick.
        /// </summary>
        public LayerMask ExcludeMask;
        public bool BlockTarget;
        /// <summary>
        /// Lua chunks that StartLua runs in list order. They run before App is assigned, so their
        /// top-level code cannot reach App, but functions they define can when called later.
        /// </summary>
        public List<TextAsset> LuaFunctions = new List<TextAsset>(0);
        public float surfaceOffset = 0.1f;

        /// <summary>
        /// The single Lua state. The resume script, implif's condition results, DoScript and
        /// GetNexCourFuncNr all read and write its globals.
        /// </summary>
        public LuaInterface.Lua env = new LuaInterface.Lua();
        /// <summary>
        /// Resume script, run from LateUpdate while coroutineIle is above zero. It steps coDial, co
        /// and co0..co9 once each and recounts coroutineIle from zero, so once every coroutine is
        /// dead the count drops to 0 and LateUpdate stops running the script. coroutineLastFree
        /// ends up as the highest-numbered dead slot among co0..co9 seen in this pass;
        /// GetNexCourFuncNr sets it back to -1 when it hands that slot out.
        /// </summary>
        private string coro =
        @"
coroutineIle=0
if coDial then
if coroutine.status(coDial) ~= 'dead' then
coroutineIle=coroutineIle+1
--print('----', count) ;
--errorfree, value = 
coroutine.resume(coDial)
end
end

if co then
if coroutine.status(co) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co)
end
end

if co0 then
if coroutine.status(co0) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co0)
else
    coroutineLastFree=0
end
end

if co1 then
if coroutine.status(co1) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co1)
else
    coroutineLastFree=1
end
end

if co2 then
if coroutine.status(co2) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co2)
else
    coroutineLastFree=2
end
end

if co3 then
if coroutine.status(co3) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co3)
else
    coroutineLastFree=3
end
end

if co4 then
if coroutine.status(co4) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co4)
else
    coroutineLastFree=4
end
end

if co5 then
if coroutine.status(co5) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co5)
else
    coroutineLastFree=5
end
end

if co6 then
if coroutine.status(co6) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co6)
else
    coroutineLastFree=6
end
end

if co7 then
if coroutine.status(co7) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co7)
else
    coroutineLastFree=7
end
end

if co8 then
if coroutine.status(co8) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co8)
else
    coroutineLastFree=8
end
end

if co9 then
if coroutine.status(co9) ~= 'dead' then
coroutineIle=coroutineIle+1
coroutine.resume(co9)
else
    coroutineLastFree=9
end
end

";


        /// <summary>
        /// The last coroutine slot, 0 to 9, that GetNexCourFuncNr handed out. The round robin
        /// continues from it.
        /// </summary>
        public int lastfunc;

        /// <summary>
        /// Latest ImHere copy. Each copy is scheduled for destruction timeShowImhere seconds after
        /// it is created.
        /// </summary>
        private UnityEngine.Object formoment;
        /// <summary>
        /// Lifetime of the ImHere markers. LateUpdate sets it back to 3 after each burst, so a time
        /// passed to ShowInteractiveObject applies to one burst only.
        /// </summary>
        private float timeShowImhere = 3;
        /// <summary>
        /// One-shot request, cleared by LateUpdate on the frame it spawns the markers.
        /// </summary>
        private bool ShowImhere;
        /// <summary>
        /// Copy of ShowCursor taken in Awake.
        /// </summary>
        public bool ShowCursorOrg = true;
        /// <summary>
        /// While false, Update ignores left clicks and LateUpdate keeps the cursor locked and
        /// hidden.
        /// </summary>
        public bool ShowCursor = true;
        /// <summary>
        /// Last right-button state seen by LateUpdate: -1 before the first frame, 1 while the
        /// button is held and 0 otherwise. Events fire only when the state changes. Because the
        /// start value is -1, the first frame sends OnTPPMode once if a character is selected.
        /// </summary>
        public int lasttrybe = -1;

        /// <summary>
        /// World point above the auto-targeted object. Vector3.zero means there is no target.
        /// </summary>
        public Vector3 shootTarget = Vector3.zero;
        /// <summary>
        /// Time of the last auto-target hit. shootTarget is kept for 0.7 s after it.
        /// </summary>
        float shootTargetTime;
        /// <summary>
        /// Screen point reused by every auto-target probe.
        /// </summary>
        Vector3 tmpV3 = Vector3.zero;
        /// <summary>
        /// Overwritten by each probe ring in LateUpdate. It ends at the ring where the last target
        /// was found, or at 0.05 when none was found.
        /// </summary>
        public float shootTargetSize = 0.07f;

        /// <summary>
        /// Live subtitle switch, changed by showtext steps. StartShowTextOnScreen holds the value
        /// from the start of the script, which the exit step restores.
        /// </summary>
        public bool ShowTextOnScreen = true;
        public bool StartShowTextOnScreen = true;

        public string FirstPersonDefaultVoice = "vman";
        public string SecondPersonDefaultVoice = "vwoman";

        public string[] Values = new string[180];
        public string[] LocalVars = new string[180];
        public List<EvNode> LocalValues = new List<EvNode>(0);
        /// <summary>
        /// One entry per playable step. playvoicetxt builds the list with biezacyclip as the write
        /// index, and dSpeak consumes it with biezacyclip as the read index.
        /// </summary>
        public List<LineParameters> lineParam = new List<LineParameters>(0);
        public ModalPanel modalPanel;
        /// <summary>
        /// The tables m_k, m_ko, v_man, m_ed and k_kh hold 60 strings each and are filled by
        /// playvoicetxt. A spoken line's voice resource path ends with the entry of v_man, m_ko or
        /// k_kh at the line's sampleIndex.
        /// </summary>
        string[] m_k = new string[60];
        string[] m_ko = new string[60];
        string[] v_man = new string[60];
        string[] m_ed = new string[60];
        string[] k_kh = new string[60];
        /// <summary>
        /// Set by Update: -1 for a new press, 1 for a single click, 2 for a double click and 100
        /// for a long press. LateUpdate resets it to 0 on every frame without a left press, so
        /// values Update sets on other frames last only until LateUpdate of that same frame.
        /// </summary>
        public int clicktype;
        /// <summary>
        /// Voice or speaker name used for lines without a head. It changes with each spoken line
        /// and is kept between scripts.
        /// </summary>
        public string lastshortcut = "vman";
        /// <summary>
        /// Characters per unit of line length. The length divided by this value gives the voice
        /// table index, and, while an audio clip is open, ten times the wait. With 0.91, a
        /// 45-character line gives 49.45, so index 49 and a wait of 4.945 s.
        /// </summary>
        public float speedtext = 0.91f;
        /// <summary>
        /// Button names that InputGetButton will read. Names not listed always read as not pressed.
        /// </summary>
        public List<string> lockaxis = new List<string>(0);

        /// <summary>
        /// Passed to SetWelnerixInternalValues by AddClicked, which always uses None.
        /// </summary>
        public enum VariableOptions
        {
            None = 0,
            Temporary = 2
        }

        /// <summary>
        /// One step of a line script. Playlist holds a resource path or a step marker such as
        /// [anim, [camera, [exit or [null]. Textlist holds the text as shortcut;text or the step's
        /// arguments. Commands holds one kind:value; entry, which dSpeak checks before Playlist.
        /// speaklist holds the speaker.
        /// </summary>
        public class LineParameters
        {
            public WelnerixEvent speaklist;
            public string Playlist = string.Empty;
            public string Textlist = string.Empty;
            public string Commands = string.Empty;
        }

        /// <summary>
        /// Set by Dialog. implif runs its Lua through this object, ChoiceAlternative advances it,
        /// and the exit step calls its Analyse. implif and ChoiceAlternative require it to be set.
        /// </summary>
        public WelnerixDialog Curr_Dialog;

        /// <summary>
        /// Set in Awake. If several copies exist, the one that woke last is kept.
        /// </summary>
        public static WelnerixCommon Instance;
        /// <summary>
        /// Runtime copy of the WelnerixDB resource made by DBInit.
        /// </summary>
        public WelnerixDB welnerixDB;

        /// <summary>
        /// Script that Play passes to playvoicetxt.
        /// </summary>
        public string text;
        /// <summary>
        /// Source for speech and audio steps. playvoicetxt adds one to this object when it is
        /// missing.
        /// </summary>
        public AudioSource audioSource;
        private AudioClip clip;
        public AudioClip BackgroundClip;
        public AudioSource BackgroundAudioSource;

        /// <summary>
        /// ilosclipow is the number of steps, biezacyclip the current step index and czastrwania
        /// the delay before the next step. wait is an extra delay, set to 0.002 only when a script
        /// starts from idle.
        /// </summary>
        public int ilosclipow;
        public int biezacyclip;
        public float czastrwania;
        public float wait;

        private Animator animator;

        /// <summary>
        /// Speaker assigned to each new step. It changes only on spoken lines and is kept between
        /// scripts, so control lines inherit the last speaker.
        /// </summary>
        private WelnerixEvent speakobj = null;

        /// <summary>
        /// Length of the open audio clip and the index of its step. A closing step uses them to
        /// scale the waits of the lines played over that clip.
        /// </summary>
        private float audiolen;
        private int audioindex;
        public string txtfordebug;

        /// <summary>
        /// The single copy shown by ShowInCameraEquipment, destroyed when the next one is shown.
        /// </summary>
        private WelnerixEvent inequipment;

        /// <summary>
        /// An object with this name must exist. Its WelnerixObjCommon is returned, or null when it
        /// has none.
        /// </summary>
        public WelnerixObjCommon Find(string varname)
        {

            return GameObject.Find(varname).GetComponent<WelnerixObjCommon>();
        }

        /// <summary>
        /// WelnerixInventory found lazily on Instance by CheckActiveWindows and cached there.
        /// </summary>
        WelnerixInventory ai;
        /// <summary>
        /// Maps a button index to the index of its alternative in the current DialogElement. It is
        /// filled by Alternatives and read by NextAction.
        /// </summary>
        int[] step2but = new int[20];

        /// <summary>
        /// Click handler of choice button step: turns the button index into the alternative index,
        /// hides every button, and then advances the dialogue along that alternative.
        /// </summary>
        public void NextAction(int step)
        {
            step = step2but[step];
            foreach (GameObject a in AlternativeObjects)
            {
                a.SetActive(false);
            }
            ChoiceAlternative(step);
        }

        /// <summary>
        /// Hides the choice buttons, skipping null entries, and picks a camera before SetMobile
        /// shows or hides the mobile canvases.
        /// </summary>
        void Start()
        {
            foreach (GameObject go in AlternativeObjects)
            {
                if (go != null)
                {
                    go.SetActive(false);
                }
            }
            if (GameCamera == null)
            {
                GameCamera = Camera.main;
            }
            SetMobile();
        }

        /// <summary>
        /// Looks only at the direct children of /Welnerix/WelnerixGUI. The two mobile canvases
        /// follow ismobile, and their MobileJoystick, TouchpadTurn and TouchpadLook children follow
        /// the settings. TouchpadLook is changed only while it is active, so once hidden this
        /// method never shows it again.
        /// </summary>
        public void SetMobile()
        {
            GameObject go = GameObject.Find("/Welnerix/WelnerixGUI");
            if (go != null)
            {
                foreach (Transform Child in go.gameObject.transform)
                {
                    if (Child.gameObject.name == "Canvas Mobile Controler" || Child.gameObject.name == "Canvas Mobile Button")
                    {
                        Child.gameObject.SetActive(ismobile);
                        foreach (Transform Child2 in Child)
                        {
                            if (Child2.gameObject.name == "MobileJoystick")
                            {
                                Child2.gameObject.SetActive(setting_ShowMobileJoystick);
                            }
                            if (Child2.gameObject.name == "Touchpads")
                            {
                                foreach (Transform Child3 in Child2)
                                {
                                    if (Child3.gameObject.name == "TouchpadTurn")
                                    {
                                        Child3.gameObject.SetActive(setting_ShowTouchpadTurn);
                                    }
                                    if (Child3.gameObject.name == "TouchpadLook" && Child3.gameObject.activeSelf)
                                    {
                                        Child3.gameObject.SetActive(setting_ShowTouchpadLook);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the clicked object and records it on the selected character's WelnerixEvent as
        /// LastClickedObject. It also records LastDetectPerson or LastDetectItem, depending on the
        /// object's tag. Selected must hold an element.
        /// </summary>
        public void AddClicked(GameObject obj, int options)
        {
            if (options == 0)
            {
                Clicked.Clear();
            }
            Clicked.Add(obj);
            if (obj.tag == "PersonWelnerix" && Selected[0] != null && obj.GetComponent<WelnerixEvent>() != null)
            {
                Selected[0].GetComponent<WelnerixEvent>().SetWelnerixInternalValues("LastDetectPerson", obj.GetComponent<WelnerixEvent>(), VariableOptions.None);
            }
            if (obj.tag == "ItemWelnerix" && Selected[0] != null && obj.GetComponent<WelnerixEvent>() != null)
            {
                Selected[0].GetComponent<WelnerixEvent>().SetWelnerixInternalValues("LastDetectItem", obj.GetComponent<WelnerixEvent>(), VariableOptions.None);
            }
            if (Selected[0] != null && obj.GetComponent<WelnerixEvent>() != null)
            {
                Selected[0].GetComponent<WelnerixEvent>().SetWelnerixInternalValues("LastClickedObject", obj.GetComponent<WelnerixEvent>(), VariableOptions.None);
            }
        }

        /// <summary>
        /// Accepts any index below the number of language files. Passing -1 turns translation off.
        /// </summary>
        public void dChangeLang(int lang)
        {
            if (lang < LanguageFile.Count)
            {
                ChoiceLanguage = lang;
            }
        }

        /// <summary>
        /// Looks up co in the chosen language text, whose entries are written as "key";"value".
        /// Example: with the line "Open";"Ouvrir", the input Open followed by a newline returns
        /// Ouvrir. A missing key or an empty value returns the input without its trailing newline,
        /// and the first matching entry wins.
        /// </summary>
        public string dTtranslate(string co)
        {
            // Only one trailing newline is dropped, and only from strings longer than one
            // character.
            if (co.Length > 1 && co.Substring(co.Length - 1, 1) == "\n")
            {
                co = co.Substring(0, co.Length - 1);
            }
            string wynik = string.Empty;
            if (ChoiceLanguage != -1 && LanguageFile != null && LanguageFile.Count > ChoiceLanguage && LanguageFile[ChoiceLanguage] != null && LanguageFile[ChoiceLanguage].textfile != null)
            {
                // The key must appear exactly as "key";" anywhere in the text. Splitting with a
                // count of 2 keeps everything after the first match in big[1].
                string[] big = LanguageFile[ChoiceLanguage].textfile.text.Split(new[] { "\"" + co + "\";\"" }, 2, System.StringSplitOptions.None);
                if (big.Length > 1)
                {
                    // The value ends at the first quote followed by a newline, a carriage return
                    // or a semicolon. The added "\n" lets a value at the very end of the file,
                    // with no line break after its closing quote, still end at "\n".
                    string[] small = (big[1] + "\n").Split(new[] { "\"\n", "\"\r", "\";" }, 2, System.StringSplitOptions.None);
                    if (small != null && small[0] != null)
                    {
                        wynik = small[0];
                    }
                }
            }
            if (wynik == null || wynik == string.Empty)
            {
                return co;
            }
            return wynik;
        }

        /// <summary>
        /// Shows one button for each alternative whose condition is empty or passes implif, filling
        /// the buttons from index 0 with no gaps. With conditions "", "false" and "", buttons 0 and
        /// 1 map to alternatives 0 and 2 through step2but. AlternativeObjects needs at least as
        /// many entries as there are shown alternatives, and conditions must be as long as
        /// alternatives.
        /// </summary>
        public void Alternatives(DialogElement cn)
        {
            int choicenr = -1;
            for (int t1 = 0; t1 < cn.alternatives.Count; t1++)
            {
                if (cn.conditions[t1] != string.Empty)
                {
                    if (implif(cn.conditions[t1]))
                    {
                        choicenr++;
                    }
                    else
                    {
                        // A failed condition takes no button, so later alternatives move up one
                        // place.
                        continue;
                    }
                }
                else
                {
                    choicenr++;
                }

                // Only the button's child named Text is filled. The break stops after that child,
                // so the button's other children are left alone.
                foreach (Transform ot in AlternativeObjects[choicenr].transform)
                {
                    if (ot != null && ot.gameObject != null && ot.name == "Text")
                    {
                        AlternativeObjects[choicenr].gameObject.SetActive(true);
                        // Buttons are reused between choices, so old listeners are removed to keep
                        // an earlier choice's index from firing as well.
                        AlternativeObjects[choicenr].gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
                        step2but[choicenr] = t1;
                        // Literal indices are used because choicenr is declared outside the loop,
                        // and a lambda capturing it would see its final value. Buttons at index 4
                        // or above are shown but get no listener.
                        if (choicenr == 0)
                        {
                            AlternativeObjects[choicenr].gameObject.GetComponent<Button>().onClick.AddListener(() => NextAction(0));
                        }
                        else if (choicenr == 1)
                        {
                            AlternativeObjects[choicenr].gameObject.GetComponent<Button>().onClick.AddListener(() => NextAction(1));
                        }
                        else if (choicenr == 2)
                        {
                            AlternativeObjects[choicenr].gameObject.GetComponent<Button>().onClick.AddListener(() => NextAction(2));
                        }
                        else if (choicenr == 3)
                        {
                            AlternativeObjects[choicenr].gameObject.GetComponent<Button>().onClick.AddListener(() => NextAction(3));
                        }
                        // The label shows the translated alternative, while step2but keeps its
                        // index.
                        ot.GetComponent<Text>().text = dTtranslate(cn.alternatives[t1]);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Returns a slot number from 0 to 9 for a new Lua coroutine, which the resume script steps
        /// when it is stored in the matching global co0 to co9. Adding one to coroutineIle first
        /// makes LateUpdate run the resume script from the next frame, even before the script has
        /// counted the new coroutine.
        /// </summary>
        public int GetNexCourFuncNr()
        {
            env["coroutineIle"] = env.GetNumber("coroutineIle") + 1;
            double a = env.GetNumber("coroutineLastFree");
            // -1 is the value StartLua stores. Any other value is a dead slot reported by the
            // resume script and is reused here. The value is cleared here, so calls made before
            // the next resume pass do not get the same slot.
            if (a != -1)
            {
                env["coroutineLastFree"] = -1;
                lastfunc = (Int32)a;
                return lastfunc;
            }
            // Round robin when no free slot is known, passing over slots whose coroutine is still
            // alive (when all ten are, the tenth one tried is taken). lastfunc 9 wraps to 0, and
            // with the default 0 the first call returns 1.
            for (int n = 0; n < 10; n++)
            {
                lastfunc++;
                if (lastfunc > 9)
                {
                    lastfunc = 0;
                }
                // DoString returns an object array, and its first element is the Lua boolean, true
                // when that slot still holds a live coroutine.
                if (!(bool)env.DoString("return co" + lastfunc + " ~= nil and coroutine.status(co" + lastfunc + ") ~= 'dead'")[0])
                {
                    break;
                }
            }
            return lastfunc;
        }



        /// <summary>
        /// Runs, in order: auto-aim, the clicktype reset, right-button mode switching, cursor
        /// state, one resume pass over the Lua coroutines, and the ImHere burst. It runs after
        /// Update, so it sees the clicktype that Update set in the same frame.
        /// </summary>
        void LateUpdate()
        {
            if (setting_AutoTarget)
            {
                // Probes start at the screen centre in pixels.
                int aim_x = Screen.width / 2;
                int aim_y = Screen.height / 2;
                bool aim_found = false;
                // Probes the screen centre, then rings of growing radius around it, sized from 0.01
                // to 0.05 of the screen.
                for (int ntry = 0; ntry < 6; ntry++)
                {
                    shootTargetSize = 0.01f * ntry;
                    float docelowy_x = Screen.width;
                    float docelowy_y = Screen.height;
                    // xw scales the vertical offset by the aspect ratio so each ring is square in
                    // pixels. On 1920x1080 with ring 3 (size 0.03), x moves 1920*0.03 = 57.6 px
                    // and y moves 1080*0.03*1.778 = 57.6 px.
                    float xw = (docelowy_x / docelowy_y);
                    for (int ntry2 = 0; ntry2 < 9; ntry2++)
                    {
                        // Ring 0 has size 0, so all nine probes hit the centre. Only that first
                        // probe sets the centre explicitly.
                        if (ntry2 == 0 && ntry == 0)
                        {
                            tmpV3.x = aim_x; tmpV3.y = aim_y;
                        }
                        if (ntry2 == 1) { tmpV3.x = aim_x + Screen.width * shootTargetSize; tmpV3.y = aim_y; }
                        if (ntry2 == 2) { tmpV3.x = aim_x; tmpV3.y = aim_y - Screen.height * shootTargetSize * xw; }
                        if (ntry2 == 3) { tmpV3.x = aim_x; tmpV3.y = aim_y + Screen.height * shootTargetSize * xw; }
                        if (ntry2 == 4) { tmpV3.x = aim_x - Screen.width * shootTargetSize; tmpV3.y = aim_y; }
                        if (ntry2 == 5) { tmpV3.x = aim_x + Screen.width * shootTargetSize; tmpV3.y = aim_y + Screen.height * shootTargetSize * xw; }
                        if (ntry2 == 6) { tmpV3.x = aim_x + Screen.width * shootTargetSize; tmpV3.y = aim_y - Screen.height * shootTargetSize * xw; }
                        if (ntry2 == 7) { tmpV3.x = aim_x - Screen.width * shootTargetSize; tmpV3.y = aim_y + Screen.height * shootTargetSize * xw; }
                        if (ntry2 == 8) { tmpV3.x = aim_x - Screen.width * shootTargetSize; tmpV3.y = aim_y - Screen.height * shootTargetSize * xw; }
                        Ray ray = GameCamera.ScreenPointToRay(tmpV3);
                        RaycastHit hit;
                        // Rays reach 100 units and take the first collider on any layer.
                        if (Physics.Raycast(ray, out hit, 100))
                        {
                            WelnerixEvent aevent = hit.transform.gameObject.GetComponent<WelnerixEvent>();
                            // Only objects with WelnerixEvent and at least one class template
                            // count, and never the selected character.
                            if (aevent != null && aevent.gameObject != Selected[0] && aevent.classTemplates.Count > 0)
                            {
                                // Aims 70% of the collider height above the object's pivot, or 1.3
                                // when the object has neither a capsule nor a box collider. A 2 m
                                // capsule gives a point 1.4 above the pivot.
                                float with_height = 1.3f;
                                if (aevent.gameObject.GetComponent<CapsuleCollider>() != null)
                                {
                                    with_height = aevent.gameObject.GetComponent<CapsuleCollider>().height * 0.7f;
                                }
                                else if (aevent.gameObject.GetComponent<BoxCollider>() != null)
                                {
                                    with_height = aevent.gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.7f;
                                }
                                shootTarget = aevent.gameObject.transform.position;
                                shootTarget.y = shootTarget.y + with_height;
                                shootTargetTime = Time.time;
                                aim_found = true;
                                break;
                            }
                        }
                    }
                }
                // A target found within the last 0.7 s is kept even when this frame's probes miss.
                // After that, shootTarget is cleared to zero.
                if (!aim_found && shootTargetTime + 0.7f < Time.time)
                {
                    shootTarget = Vector3.zero;
                }
            }
            // Only press frames keep clicktype, so any 1, 2 or 100 set by Update on other frames
            // lasts only for the rest of that frame.
            if (Input.GetMouseButtonDown(0) == false)
            {
                clicktype = 0;
            }

            // Holding the right button means shoot mode. The OnTPPShootMode or OnTPPMode events go
            // to the selected character and to every equipped item only on the frame the state
            // changes.
            if (Input.GetMouseButton(1))
            {
                if (lasttrybe != 1 && Selected != null && Selected.Count > 0 && Selected[0] != null)
                {
                    WelnerixEvent ev = Selected[0].GetComponent<WelnerixEvent>();
                    if (ev)
                    {
                        ev.CallEvent("OnTPPShootMode", string.Empty);
                        // The crosshair is turned on only when the character holds an item usable
                        // for shoot, and SetCameraCrossHair then also checks the character's own
                        // setting.
                        WelnerixEvent wp = ev.GetUseItem("shoot");
                        if (wp == null)
                        {
                            SetCameraCrossHair(0);
                        }
                        else
                        {
                            SetCameraCrossHair(1);
                        }
                        for (int n = 0; n < ev.EquipmentSlots.Count; n++)
                        {
                            if (ev.EquipmentSlots[n].o_value)
                            {
                                ev.EquipmentSlots[n].o_value.CallEvent("OnTPPShootMode", string.Empty);
                            }
                        }
                    }
                }
                lasttrybe = 1;
            }
            else
            {
                // Also runs on the very first frame, because lasttrybe starts at -1.
                if (lasttrybe != 0 && Selected != null && Selected.Count > 0 && Selected[0] != null)
                {
                    WelnerixEvent ev = Selected[0].GetComponent<WelnerixEvent>();
                    if (ev)
                    {
                        SetCameraCrossHair(0);
                        ev.CallEvent("OnTPPMode", string.Empty);
                        for (int n = 0; n < ev.EquipmentSlots.Count; n++)
                        {
                            if (ev.EquipmentSlots[n].o_value)
                            {
                                ev.EquipmentSlots[n].o_value.CallEvent("OnTPPMode", string.Empty);
                            }
                        }
                    }
                }
                lasttrybe = 0;
            }
            // The cursor is free only while ShowCursor is set and the right button is up. Shoot
            // mode always locks and hides it.
            if (ShowCursor && !Input.GetMouseButton(1))
            {
                Cursor.lockState = CursorLockMode.None;
                UnityEngine.Cursor.visible = true;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
                UnityEngine.Cursor.visible = false;
            }
            // The resume script runs only while the Lua count of live coroutines is above zero,
            // and it recounts on every pass.
            if (env.GetNumber("coroutineIle") > 0)
            {
                env.DoString(coro);
            }
            // Every object tagged ItemWelnerix or PersonWelnerix whose Owner value is unset gets a
            // temporary ImHere marker at its position.
            if (ShowImhere)
            {
                ShowImhere = false;
                GameObject[] gos1 = GameObject.FindGameObjectsWithTag("ItemWelnerix");
                foreach (GameObject go1 in gos1)
                {
                    WelnerixEvent ev = go1.GetComponent<WelnerixEvent>();
                    if (ev && ev.GetWelnerixInternalValues("Owner") == null)
                    {
                        formoment = GameObject.Instantiate(ImHere.gameObject, go1.transform.position, go1.transform.rotation);
                        GameObject.DestroyObject(formoment, timeShowImhere);
                    }
                }
                gos1 = GameObject.FindGameObjectsWithTag("PersonWelnerix");
                foreach (GameObject go1 in gos1)
                {
                    WelnerixEvent ev = go1.GetComponent<WelnerixEvent>();
                    if (ev && ev.GetWelnerixInternalValues("Owner") == null)
                    {
                        formoment = GameObject.Instantiate(ImHere.gameObject, go1.transform.position, go1.transform.rotation);
                        GameObject.DestroyObject(formoment, timeShowImhere);
                    }
                }
                // Restores the default 3 s, so a custom time from ShowInteractiveObject applies to
                // one burst only.
                timeShowImhere = 3;
            }
        }

        float _buttonDownPhaseStart;
        float _doubleClickPhaseStart = -1f;
        GameObject _pressedObject;
        /// <summary>
        /// Sorts left clicks into clicktype values. -1 is set on the press frame, or 2 when the
        /// press comes within 0.2 s of the previous release. 100 means released after more than 1
        /// s, and the object pressed then gets OnClick again. 2 is also set on a release within 0.2
        /// s of the previous release. 1 is set once 0.2 s pass after a release with no second one.
        /// World clicks are handled on the press frame, where -1 is turned into a single click
        /// before OnClick is sent.
        /// </summary>
        void Update()
        {

            // Example: a release at t = 5.00 followed by a press at t = 5.15 gives 2. A press with
            // no recent release gives -1.
            if (Input.GetMouseButtonDown(0))
            {
                _buttonDownPhaseStart = Time.time;
                clicktype = Time.time - _doubleClickPhaseStart < 0.2f ? 2 : -1;
                _pressedObject = null;
            }


            // _doubleClickPhaseStart is above -1 only after a short release. When 0.2 s pass with
            // no second release, the click is classed as single.
            if (_doubleClickPhaseStart > -1f && Time.time - _doubleClickPhaseStart > 0.2f)
            {
                _doubleClickPhaseStart = -1f;
                clicktype = 1;
            }
            if (Input.GetMouseButtonUp(0))
            {
                // A hold longer than 1 s cancels the double-click window and sends OnClick a
                // second time to the object hit on the press frame, if there was one.
                if (Time.time - _buttonDownPhaseStart > 1f)
                {
                    Debug.Log("long click");
                    _doubleClickPhaseStart = -1f;
                    clicktype = 100;
                    if (_pressedObject != null)
                    {
                        _pressedObject.SendMessage("OnClick", transform);
                    }
                }
                else if (Time.time - _doubleClickPhaseStart < 0.2f)
                {
                    _doubleClickPhaseStart = -1f;
                    clicktype = 2;
                }
                else
                {
                    _doubleClickPhaseStart = Time.time;
                }
            }

            // Everything below runs only on the frame the left button goes down.
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }

            if (!ShowCursor)
                return;

            wasclick = true;

            // World clicks are ignored while the game camera is inactive, while a dialogue is
            // running or while CheckActiveWindows reports an open window.
            if (GameCamera.gameObject.activeSelf && talkingDialog == 0 && CheckActiveWindows(string.Empty) == false)
            {
                Ray ray = GameCamera.ScreenPointToRay(Input.mousePosition);

                RaycastHit hit;
                // over_ui stays true only when the pointer is not over a UI object. The 3D world
                // raycast below runs only then.
                var over_ui = true;
                if (EventSystem.current.IsPointerOverGameObject())
                {
                    over_ui = false;
                }
                // For a touch that is not a double tap, a finger that has just begun over UI also
                // blocks the 3D raycast.
                if (Input.touches.Count() > 0 && Input.touches[0].tapCount != 2)
                {
                    if (over_ui && Input.touchCount > 0)
                    {
                        if (Input.GetTouch(0).phase == TouchPhase.Began)
                        {
                            if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
                            {
                                over_ui = false;
                            }
                        }
                    }
                }
                if (over_ui)
                {
                    // A miss on ExcludeMask counts as a ground click, and a hit on it counts as an
                    // object click.
                    if (Physics.Raycast(ray, out hit, 100f, ExcludeMask) == false)
                    {
                        if (setting_SetDestinationByDoubleClick)
                        {
                            if (Physics.Raycast(ray, out hit, 100f, ActiveOnMask))
                            {
                                // This object's transform serves as the destination marker, moved
                                // to the hit point and handed to the character in SetTarget.
                                transform.position = hit.point;
                                if (Selected[0] != null)
                                {
                                    Selected[0].SendMessage("SetTarget", transform);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A fresh press on an object is settled as a single click before OnClick
                        // is sent. A value of 2 is left as it is.
                        if (clicktype == -1)
                        {
                            clicktype = 1;
                        }
                        if (hit.collider.gameObject != null)
                        {
                            // The hit object must carry WelnerixEvent to receive OnClick. It is
                            // remembered so that a long press can send OnClick again.
                            if (hit.collider.gameObject.GetComponent<WelnerixEvent>())
                            {
                                hit.collider.gameObject.SendMessage("OnClick", transform);
                                _pressedObject = hit.collider.gameObject;
                            }
                            else
                            {
                                // A child collider without WelnerixEvent passes the click to its
                                // parent, so the collider must have a parent.
                                if (hit.collider.gameObject.transform.parent.gameObject.GetComponent<WelnerixEvent>())
                                {
                                    hit.collider.gameObject.transform.parent.gameObject.SendMessage("OnClick", transform);
                                    _pressedObject = hit.collider.gameObject.transform.parent.gameObject;
                                }
                            }
                        }
                    }
                }

                // The 2D checks probe the point under the cursor with a zero direction, and they
                // run whether or not the pointer is over UI. A hit on ActiveOnMask sends SetTarget
                // with this transform without moving it.
                RaycastHit2D hit2D = Physics2D.Raycast(GameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 100f, ActiveOnMask);

                if (hit2D.collider != null)
                {
                    if (Selected[0] != null)
                    {
                        Selected[0].SendMessage("SetTarget", transform);
                    }
                }

                // A 2D hit on ExcludeMask is handled as an object click, like the 3D case, and a
                // press of -1 becomes a single click first.
                hit2D = Physics2D.Raycast(GameCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 100f, ExcludeMask);

                if (hit2D.collider != null)
                {
                    Debug.Log("onclick2d:" + hit2D.collider);
                    if (clicktype == -1)
                    {
                        clicktype = 1;
                    }
                    hit2D.collider.gameObject.SendMessage("OnClick", transform);
                    _pressedObject = hit2D.collider.gameObject;
                }

            }
        }

        /// <summary>
        /// Starts the first dialogue whose symbol or name equals name, after copying its background
        /// clip for playvoicetxt. A name that matches nothing leaves Curr_Dialog unchanged and
        /// starts nothing.
        /// </summary>
        public void Dialog(string name)
        {
            foreach (WelnerixDialog dial in Dialogs)
            {
                if (dial.dialog_symbol == name || dial.dialog_name == name)
                {
                    Curr_Dialog = dial;
                    BackgroundClip = Curr_Dialog.BackgroundClip;
                    Curr_Dialog.StartDialog();
                    break;
                }
            }
        }

        /// <summary>
        /// Follows the given output of the current dialogue element and lets the dialogue analyse
        /// the new element. Nothing happens when the dialogue has no current element.
        /// </summary>
        public void ChoiceAlternative(int alternative)
        {
            if (Curr_Dialog.o_element != null)
            {
                Curr_Dialog.o_element = Curr_Dialog.GetNodeOut(Curr_Dialog.o_element, alternative);
                Curr_Dialog.Analyse();
            }
        }

        /// <summary>
        /// Instance is set first so the later steps and other components can use it. The subtitle
        /// is hidden before any script plays, and StartLua comes last so the Lua globals are seeded
        /// after the database copy exists.
        /// </summary>
        void Awake()
        {

            Instance = this;
            ShowCursorOrg = ShowCursor;

            for (int i = 0; i < LayerValues.Count; i++)
            {
                // b1 true lets the two layers collide, and b1 false makes them ignore each other.
                Physics2D.IgnoreLayerCollision(LayerValues[i].i1, LayerValues[i].i2, !LayerValues[i].b1);
            }

            DBInit();

            if (TextObject != null)
            {
                TextObject.SetActive(false);
            }
            StartLua();
        }

        public void DBInit()
        {
            // Works on a copy of the WelnerixDB resource, so runtime changes do not alter the
            // loaded asset.
            welnerixDB = (WelnerixDB)Instantiate(Resources.Load("WelnerixDB", typeof(WelnerixDB)));
        }

        /// <summary>
        /// Runs every Lua chunk, then publishes ObjectsForLua as App and seeds the coroutine
        /// globals. coroutineIle is 0, so LateUpdate skips the resume script, and coroutineLastFree
        /// is -1, meaning no free slot is known.
        /// </summary>
        public void StartLua()
        {
            for (int i = 0; i < LuaFunctions.Count; i++)
            {
                env.DoString(LuaFunctions[i].text);
            }

            env["App"] = ObjectsForLua;
            env["coroutineIle"] = 0;
            env["coroutineLastFree"] = -1;
        }

        /// <summary>
        /// Signed angle between obj.forward and world forward, using the sign of the cross
        /// product's y. Facing +X gives Vector3.Angle 90 and cross (0,-1,0), so the result is -90.
        /// The camera and spawn code feed this into sin(dy) and sin(dy - 90) to place things one
        /// unit to the side.
        /// </summary>
        public float AngleAboutY(Transform obj)
        {
            Vector3 side = obj.forward;
            float angle = Vector3.Angle(side, Vector3.forward);
            float sign = Mathf.Sign(Vector3.Cross(side, Vector3.forward).y);
            return angle * sign;
        }

        #region Dialog playing
        public void Play()
        {
            playvoicetxt(text);
        }
        /// <summary>
        /// Turns a whole script into steps, one line at a time, and then starts dSpeak. A line head
        /// such as [audio:x], [wait:x], [autocamera], [mute], [showtext], [anim:...], [camera:...],
        /// [dialog:x] or [exit] becomes a control step. A [name] head, or no head at all, makes a
        /// spoken line. Lines shorter than two characters or starting with [[ are dropped.
        /// </summary>
        public void playvoicetxt(string tekstcaly)
        {
            txtfordebug = tekstcaly;
            // Snapshots the live settings so that the exit step can restore any changes made by
            // mute and showtext steps.
            StartShowTextOnScreen = ShowTextOnScreen;
            startmute = mute;

            // Puts the dialogue camera on AnimObjects[0], turned 160 degrees, then moved one unit
            // sideways and 1.5 up.
            if (AnimObjects.Count > 0 && CameraObject != null)
            {
                CameraObject.transform.position = AnimObjects[0].transform.position;
                CameraObject.transform.rotation = AnimObjects[0].transform.rotation;
                CameraObject.transform.rotation = CameraObject.transform.rotation * Quaternion.Euler(0, 160, 0);
                float dy = AngleAboutY(CameraObject.transform);
                CameraObject.transform.position += new Vector3(Mathf.Sin(dy * Mathf.Deg2Rad) * 1, 1.5F, Mathf.Sin((dy - 90) * Mathf.Deg2Rad) * 1);
            }

            // The background clip loops on its own source until something stops it. A missing
            // source is added once.
            if (BackgroundClip != null)
            {
                if (BackgroundAudioSource == null)
                {
                    BackgroundAudioSource = gameObject.AddComponent<AudioSource>();
                }
                BackgroundAudioSource.clip = BackgroundClip;
                BackgroundAudioSource.loop = true;
                BackgroundAudioSource.Play();
            }
            // Every script ends with an exit step, which restores the settings and hands control
            // back to the dialogue.
            tekstcaly += "\n[exit:]";
            string lastplay = string.Empty;
            float lastplaytime = 0;
            int ii = 0;
            // Fills the five 60-entry tables at indices 0 to 59. They supply the last part of a
            // spoken line's voice resource path, and only indices 3 to 50 are read below through
            // sampleIndex.
            if (v_man[ii] != "070")
            {
                m_ko[ii] = "050"; v_man[ii] = "040"; m_ed[ii] = "070"; m_k[ii] = "050"; k_kh[ii++] = "060";
                m_ko[ii] = "050"; v_man[ii] = "050"; m_ed[ii] = "080"; m_k[ii] = "050"; k_kh[ii++] = "060";
                m_ko[ii] = "050"; v_man[ii] = "040"; m_ed[ii] = "070"; m_k[ii] = "050"; k_kh[ii++] = "060";
                m_ko[ii] = "050"; v_man[ii] = "050"; m_ed[ii] = "080"; m_k[ii] = "050"; k_kh[ii++] = "060";
                m_ko[ii] = "050"; v_man[ii] = "040"; m_ed[ii] = "070"; m_k[ii] = "050"; k_kh[ii++] = "050";
                m_ko[ii] = "050"; v_man[ii] = "050"; m_ed[ii] = "080"; m_k[ii] = "050"; k_kh[ii++] = "060";
                m_ko[ii] = "070"; v_man[ii] = "060"; m_ed[ii] = "070"; m_k[ii] = "060"; k_kh[ii++] = "060";
                m_ko[ii] = "070"; v_man[ii] = "070"; m_ed[ii] = "080"; m_k[ii] = "070"; k_kh[ii++] = "070";
                m_ko[ii] = "080"; v_man[ii] = "080"; m_ed[ii] = "070"; m_k[ii] = "090"; k_kh[ii++] = "090";
                m_ko[ii] = "090"; v_man[ii] = "090"; m_ed[ii] = "080"; m_k[ii] = "090"; k_kh[ii++] = "100";
                m_ko[ii] = "100"; v_man[ii] = "100"; m_ed[ii] = "070"; m_k[ii] = "100"; k_kh[ii++] = "100";
                m_ko[ii] = "110"; v_man[ii] = "110"; m_ed[ii] = "080"; m_k[ii] = "110"; k_kh[ii++] = "120";
                m_ko[ii] = "120"; v_man[ii] = "110"; m_ed[ii] = "070"; m_k[ii] = "120"; k_kh[ii++] = "120";
                m_ko[ii] = "130"; v_man[ii] = "130"; m_ed[ii] = "150"; m_k[ii] = "130"; k_kh[ii++] = "140";
                m_ko[ii] = "140"; v_man[ii] = "140"; m_ed[ii] = "150"; m_k[ii] = "140"; k_kh[ii++] = "140";
                m_ko[ii] = "150"; v_man[ii] = "150"; m_ed[ii] = "150"; m_k[ii] = "150"; k_kh[ii++] = "150";
                m_ko[ii] = "160"; v_man[ii] = "160"; m_ed[ii] = "150"; m_k[ii] = "160"; k_kh[ii++] = "160";
                m_ko[ii] = "170"; v_man[ii] = "170"; m_ed[ii] = "150"; m_k[ii] = "170"; k_kh[ii++] = "160";
                m_ko[ii] = "180"; v_man[ii] = "180"; m_ed[ii] = "190"; m_k[ii] = "180"; k_kh[ii++] = "180";
                m_ko[ii] = "190"; v_man[ii] = "190"; m_ed[ii] = "190"; m_k[ii] = "190"; k_kh[ii++] = "190";
                m_ko[ii] = "200"; v_man[ii] = "200"; m_ed[ii] = "210"; m_k[ii] = "200"; k_kh[ii++] = "200";
                m_ko[ii] = "210"; v_man[ii] = "210"; m_ed[ii] = "210"; m_k[ii] = "210"; k_kh[ii++] = "210";
                m_ko[ii] = "230"; v_man[ii] = "210"; m_ed[ii] = "230"; m_k[ii] = "220"; k_kh[ii++] = "220";
                m_ko[ii] = "230"; v_man[ii] = "250"; m_ed[ii] = "230"; m_k[ii] = "230"; k_kh[ii++] = "230";
                m_ko[ii] = "240"; v_man[ii] = "250"; m_ed[ii] = "240"; m_k[ii] = "240"; k_kh[ii++] = "250";
                m_ko[ii] = "250"; v_man[ii] = "260"; m_ed[ii] = "250"; m_k[ii] = "250"; k_kh[ii++] = "250";
                m_ko[ii] = "260"; v_man[ii] = "260"; m_ed[ii] = "260"; m_k[ii] = "260"; k_kh[ii++] = "260";
                m_ko[ii] = "270"; v_man[ii] = "270"; m_ed[ii] = "270"; m_k[ii] = "270"; k_kh[ii++] = "280";
                m_ko[ii] = "290"; v_man[ii] = "280"; m_ed[ii] = "280"; m_k[ii] = "280"; k_kh[ii++] = "280";
                m_ko[ii] = "290"; v_man[ii] = "290"; m_ed[ii] = "290"; m_k[ii] = "290"; k_kh[ii++] = "290";
                m_ko[ii] = "300"; v_man[ii] = "300"; m_ed[ii] = "300"; m_k[ii] = "300"; k_kh[ii++] = "300";
                m_ko[ii] = "310"; v_man[ii] = "310"; m_ed[ii] = "310"; m_k[ii] = "310"; k_kh[ii++] = "310";
                m_ko[ii] = "320"; v_man[ii] = "320"; m_ed[ii] = "320"; m_k[ii] = "320"; k_kh[ii++] = "330";
                m_ko[ii] = "330"; v_man[ii] = "330"; m_ed[ii] = "330"; m_k[ii] = "320"; k_kh[ii++] = "330";
                m_ko[ii] = "340"; v_man[ii] = "330"; m_ed[ii] = "340"; m_k[ii] = "350"; k_kh[ii++] = "340";
                m_ko[ii] = "350"; v_man[ii] = "380"; m_ed[ii] = "350"; m_k[ii] = "350"; k_kh[ii++] = "360";
                m_ko[ii] = "370"; v_man[ii] = "380"; m_ed[ii] = "360"; m_k[ii] = "360"; k_kh[ii++] = "360";
                m_ko[ii] = "370"; v_man[ii] = "380"; m_ed[ii] = "370"; m_k[ii] = "370"; k_kh[ii++] = "380";
                m_ko[ii] = "380"; v_man[ii] = "380"; m_ed[ii] = "380"; m_k[ii] = "380"; k_kh[ii++] = "380";
                m_ko[ii] = "390"; v_man[ii] = "380"; m_ed[ii] = "390"; m_k[ii] = "370"; k_kh[ii++] = "390";
                m_ko[ii] = "410"; v_man[ii] = "410"; m_ed[ii] = "400"; m_k[ii] = "360"; k_kh[ii++] = "490";
                m_ko[ii] = "410"; v_man[ii] = "410"; m_ed[ii] = "410"; m_k[ii] = "360"; k_kh[ii++] = "410";
                m_ko[ii] = "440"; v_man[ii] = "420"; m_ed[ii] = "400"; m_k[ii] = "440"; k_kh[ii++] = "420";
                m_ko[ii] = "440"; v_man[ii] = "420"; m_ed[ii] = "400"; m_k[ii] = "440"; k_kh[ii++] = "440";
                m_ko[ii] = "450"; v_man[ii] = "440"; m_ed[ii] = "410"; m_k[ii] = "440"; k_kh[ii++] = "440";
                m_ko[ii] = "460"; v_man[ii] = "440"; m_ed[ii] = "410"; m_k[ii] = "380"; k_kh[ii++] = "460";
                m_ko[ii] = "460"; v_man[ii] = "460"; m_ed[ii] = "400"; m_k[ii] = "370"; k_kh[ii++] = "460";
                m_ko[ii] = "480"; v_man[ii] = "460"; m_ed[ii] = "480"; m_k[ii] = "440"; k_kh[ii++] = "480";
                m_ko[ii] = "480"; v_man[ii] = "480"; m_ed[ii] = "480"; m_k[ii] = "500"; k_kh[ii++] = "480";
                m_ko[ii] = "500"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "500"; k_kh[ii++] = "480";
                m_ko[ii] = "500"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "500"; k_kh[ii++] = "500";
                m_ko[ii] = "500"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "500"; k_kh[ii++] = "500";
                m_ko[ii] = "500"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "360"; k_kh[ii++] = "520";
                m_ko[ii] = "500"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "360"; k_kh[ii++] = "520";
                m_ko[ii] = "500"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "360"; k_kh[ii++] = "500";
                m_ko[ii] = "500"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "360"; k_kh[ii++] = "500";
                m_ko[ii] = "370"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "360"; k_kh[ii++] = "500";
                m_ko[ii] = "370"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "360"; k_kh[ii++] = "500";
                m_ko[ii] = "360"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "360"; k_kh[ii++] = "500";
                m_ko[ii] = "360"; v_man[ii] = "480"; m_ed[ii] = "500"; m_k[ii] = "360"; k_kh[ii++] = "500";
            }
            // Blank lines are dropped here. Carriage returns stay and are removed from each part
            // below.
            string[] wiersze = tekstcaly.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            // biezacyclip is the write index. Each branch adds exactly one entry at that index, a
            // closing audio step adds one more, and dropped lines undo the loop's increment, so
            // lineParam.Count stays at biezacyclip + 1.
            biezacyclip = -1;
            lineParam = new List<LineParameters>(0);
            for (int i = 0; i < wiersze.Length; i++)
            {
                biezacyclip++;
                string[] kwiersza = wiersze[i].Split(new char[] { ']' }, System.StringSplitOptions.RemoveEmptyEntries);
                // Worked splits: [wait:2] splits on ] into one part, so it is split again on :
                // into [wait and 2]. [anna]Hi gives [anna and Hi. Plain Hi gets the head
                // [lastshortcut], for example [vman]Hi. [mute] stays as one part and is padded
                // with an empty argument.
                if (kwiersza.Length == 1 && wiersze[i].Substring(0, 1) == "[" && wiersze[i].Contains(":"))
                {
                    kwiersza = wiersze[i].Split(new char[] { ':' });
                }
                if (kwiersza.Length == 1 && kwiersza[0].Contains("[") == false)
                {
                    kwiersza = ("[" + lastshortcut + "]" + wiersze[i]).Split(new char[] { ']' });
                }
                if (kwiersza.Length == 1)
                {
                    kwiersza = new string[] { kwiersza[0], string.Empty };
                }
                kwiersza[1] = kwiersza[1].Replace("\r", string.Empty);
                // funcs keeps the leading [ so it can be compared with heads such as [wait.
                string funcs = kwiersza[0].Replace("\r", string.Empty).Trim();

                // Clears the subtitle and starts the named dialogue at once. The return means
                // dSpeak is not started, so no step parsed so far plays.
                if (funcs == "[dialog")
                {
                    TextObject.GetComponent<Text>().text = string.Empty;
                    kwiersza[1] = kwiersza[1].Replace("]", string.Empty).Trim();
                    Dialog(kwiersza[1]);
                    return;
                }
                // Audio clips run under the lines that follow. Example: with a 10 s clip and lines
                // whose waits add up to 12.5 s, lastplaytime ends at -2.5, so procent is 2.5/12.5
                // = 0.2. Each of those waits is then cut by 20% so the total matches the clip, and
                // the closing wait is negative.
                if (funcs == "[audio")
                {
                    // [audio with no argument ends the running clip, as [audio:end] does.
                    if (kwiersza[1].Length == 0) kwiersza[1] = "end";
                    // A step that closes the open clip is added on [audio:end] and before any new
                    // clip. [audio:end] with no clip open still adds a wait step.
                    if (kwiersza[1].Trim(new char[] { ' ', ']' }) == "end" || lastplay != string.Empty)
                    {
                        lineParam.Add(new LineParameters());

                        lineParam[biezacyclip].speaklist = speakobj;

                        if (lastplaytime < 0)
                        {
                            float procent = -lastplaytime / (audiolen - lastplaytime);
                            string[] commands2;
                            float cwait2 = 0;
                            for (int k = audioindex + 1; k < biezacyclip; k++)
                            {
                                commands2 = lineParam[k].Commands.Split(new[] { ":", ";" }, StringSplitOptions.RemoveEmptyEntries);
                                if (commands2.Length > 0 && commands2[0] == "wait")
                                {
                                    cwait2 = (float)System.Convert.ToDouble(commands2[1], System.Globalization.CultureInfo.InvariantCulture);
                                    cwait2 = cwait2 - procent * cwait2;
                                    lineParam[k].Commands = "wait:" + cwait2.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                                }
                            }
                        }
                        lineParam[biezacyclip].Commands = "wait:" + lastplaytime.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                        lineParam[biezacyclip].Textlist = string.Empty;
                        lastplay = string.Empty;
                        // When a new clip follows, the index moves past the closing step so the
                        // clip gets its own entry. For end, the loop's increment does this.
                        if (kwiersza[1].Trim(new char[] { ' ', ']' }) != "end")
                        biezacyclip++;                            
                    }
                    if (kwiersza[1].Trim(new char[] { ' ', ']' }) != "end")
                    {
                        lineParam.Add(new LineParameters());

                        lineParam[biezacyclip].speaklist = speakobj;
                        // The trailing ] is cut, so [audio:music] gives the resource path
                        // audio/music and the command audio:music;.
                        lastplay = funcs = "audio/" + kwiersza[1].Substring(0, kwiersza[1].Length - 1);
                        lineParam[biezacyclip].Commands = "audio:" + kwiersza[1].Substring(0, kwiersza[1].Length - 1) + ";";
                        lineParam[biezacyclip].Playlist = funcs;
                        lineParam[biezacyclip].Textlist = kwiersza[1];

                        // The clip is loaded while parsing because its length sets the closing
                        // wait. The resource must exist.
                        clip = (AudioClip)Resources.Load(lineParam[biezacyclip].Playlist);
                        lastplaytime = clip.length;
                        audioindex = biezacyclip;
                        audiolen = clip.length;
                    }
                }
                else if (funcs == "[wait")
                {
                    // [wait:2] becomes the command wait:2;, a pause with no text that keeps the
                    // current speaker.
                    lineParam.Add(new LineParameters());

                    lineParam[biezacyclip].speaklist = speakobj;
                    lineParam[biezacyclip].Commands = "wait:" + kwiersza[1].Substring(0, kwiersza[1].Length - 1) + ";";
                    lineParam[biezacyclip].Textlist = string.Empty;
                }
                else if (funcs == "[autocamera" || funcs.Trim() == "[autocamera]")
                {
                    lineParam.Add(new LineParameters());

                    lineParam[biezacyclip].speaklist = speakobj;
                    lineParam[biezacyclip].Textlist = string.Empty;
                    if (kwiersza[1].Length > 0)
                    {
                        lineParam[biezacyclip].Commands = "autocamera:" + kwiersza[1].Substring(0, kwiersza[1].Length - 1) + ";";
                    }
                    else
                    {
                        lineParam[biezacyclip].Commands = "autocamera:on;";
                    }
                }
                else if (funcs == "[mute" || funcs.Trim() == "[mute]")
                {
                    lineParam.Add(new LineParameters());

                    lineParam[biezacyclip].speaklist = speakobj;
                    lineParam[biezacyclip].Textlist = string.Empty;
                    if (kwiersza[1].Length > 0)
                    {
                        lineParam[biezacyclip].Commands = "mute:" + kwiersza[1].Substring(0, kwiersza[1].Length - 1) + ";";
                    }
                    else
                    {
                        lineParam[biezacyclip].Commands = "mute:on;";
                    }
                }
                else if (funcs == "[showtext" || funcs.Trim() == "[showtext]")
                {
                    lineParam.Add(new LineParameters());

                    lineParam[biezacyclip].speaklist = speakobj;
                    lineParam[biezacyclip].Textlist = string.Empty;
                    if (kwiersza[1].Length > 0)
                    {
                        lineParam[biezacyclip].Commands = "showtext:" + kwiersza[1].Substring(0, kwiersza[1].Length - 1) + ";";
                    }
                    else
                    {
                        lineParam[biezacyclip].Commands = "showtext:on;";
                    }
                }
                else if (funcs == "[anim" || funcs == "[camera")
                {
                    lineParam.Add(new LineParameters());

                    lineParam[biezacyclip].speaklist = speakobj;
                    funcs = kwiersza[0];
                    lineParam[biezacyclip].Playlist = funcs;
                    lineParam[biezacyclip].Textlist = kwiersza[1];
                }
                else if (funcs == "[exit")
                {
                    if (lastplay != string.Empty)
                    {
                        lineParam.Add(new LineParameters());
                        if (lastplaytime < 0)
                        {
                            float procent = -lastplaytime / (audiolen - lastplaytime);
                            string[] commands2;
                            float cwait2 = 0;
                            for (int k = audioindex + 1; k < biezacyclip; k++)
                            {
                                commands2 = lineParam[k].Commands.Split(new[] { ":", ";" }, StringSplitOptions.RemoveEmptyEntries);
                                if (commands2.Length > 0 && commands2[0] == "wait")
                                {
                                    cwait2 = (float)System.Convert.ToDouble(commands2[1], System.Globalization.CultureInfo.InvariantCulture);
                                    cwait2 = cwait2 - procent * cwait2;
                                    lineParam[k].Commands = "wait:" + cwait2.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                                }
                            }
                        }
                        lineParam[biezacyclip].Commands = "wait:" + lastplaytime.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                        lineParam[biezacyclip].Textlist = string.Empty;
                        lastplay = string.Empty;
                        biezacyclip++;
                    }

                    lineParam.Add(new LineParameters());

                    lineParam[biezacyclip].speaklist = speakobj;
                    lineParam[biezacyclip].Playlist = funcs;
                    lineParam[biezacyclip].Textlist = kwiersza[1];
                }
                else if (wiersze[i].Length < 2 || wiersze[i].Substring(0, 2) == "[[")
                {
                    biezacyclip--;
                }
                else
                {
                    // The head is stripped of [ and spaces, so [ anna becomes anna, which is
                    // matched against shortcut names.
                    funcs = funcs.TrimStart(new[] { '[', ' ' });
                    kwiersza[0] = kwiersza[0].TrimStart(new[] { '[', ' ' });

                    lineParam.Add(new LineParameters());

                    // A blank shortcut is added when the list is empty, so the search below runs
                    // once and falls back to lastshortcut's voice.
                    if (ShortcutsInDialogs.Count == 0)
                    {
                        EvNode node = new EvNode();
                        node.varname = string.Empty;
                        ShortcutsInDialogs.Add(node);
                    }
                    // The first entry that matches funcs, or has an empty name, decides. A blank
                    // entry earlier in the list ends the search before a named one. A built-in voice
                    // name becomes lastshortcut, and an empty head keeps lastshortcut's voice, both
                    // with no speaker object, so the shared TextObject shows the line.
                    for (int ip = 0; ip < ShortcutsInDialogs.Count; ip++)
                    {
                        if (funcs != "vman" && funcs != "vwoman" && funcs != "vwomanrobot" && funcs != "vman2" && funcs != "vmanrobot" && ShortcutsInDialogs[ip].varname != funcs && funcs != string.Empty && ShortcutsInDialogs[ip].varname != string.Empty)
                        {
                            continue;
                        }
                        if (funcs == "vman" || funcs == "vwoman" || funcs == "vwomanrobot" || funcs == "vman2" || funcs == "vmanrobot" || funcs == string.Empty || ShortcutsInDialogs[ip].varname == string.Empty)
                        {
                            if (funcs != "vman" && funcs != "vwoman" && funcs != "vwomanrobot" && funcs != "vman2" && funcs != "vmanrobot")
                            {
                                funcs = lastshortcut;
                            }
                            lastshortcut = funcs;
                            speakobj = null;
                        }
                        else
                        {
                            lastshortcut = ShortcutsInDialogs[ip].varname;
                            speakobj = ShortcutsInDialogs[ip].o_value;
                            if (speakobj != null)
                            {
                                funcs = speakobj.PersonDefaultVoice;
                            }
                        }
                        if (kwiersza.Length > 1)
                        {
                            // The line is translated before it is measured, so timing and the
                            // voice index follow the translated text.
                            kwiersza[1] = dTtranslate(kwiersza[1]);

                            // 30 characters at speed 0.91 give 32.97, so index 32. Results under 3
                            // use 3 and results over 50 use 50.
                            float dlwiersza = kwiersza[1].Length / speedtext;
                            int sampleIndex = (int)dlwiersza;
                            if (sampleIndex < 3)
                            {
                                sampleIndex = 3;
                            }
                            else if (sampleIndex > 50)
                            {
                                sampleIndex = 50;
                            }

                            // vman reads v_man, vman2 and vmanrobot read m_ko, and vwoman and any
                            // other voice read k_kh. The path is the voice folder, a slash and the
                            // table entry.
                            if (funcs == "vman")
                            {
                                funcs = funcs + "/" + v_man[sampleIndex] + string.Empty;
                            }
                            else if (funcs == "vman2" || funcs == "vmanrobot")
                            {
                                funcs = funcs + "/" + m_ko[sampleIndex] + string.Empty;
                            }
                            else if (funcs == "vwoman")
                            {
                                funcs = funcs + "/" + k_kh[sampleIndex] + string.Empty;
                            }
                            else
                            {
                                funcs = funcs + "/" + k_kh[sampleIndex] + string.Empty;
                            }
                            // A line with no text is marked [null], so dSpeak moves the camera and
                            // goes on with no voice.
                            if (kwiersza[1].Trim() == string.Empty)
                            {
                                lineParam[biezacyclip].Playlist = "[null]";
                                // Textlist is shortcut;text, and dSpeak shows everything after the
                                // first semicolon.
                                lineParam[biezacyclip].Textlist = kwiersza[0] + ";" + kwiersza[1];
                            }
                            else
                            {                       
                                lineParam[biezacyclip].Playlist = funcs;
                                lineParam[biezacyclip].Textlist = kwiersza[0] + ";" + kwiersza[1];
                            }
                            lineParam[biezacyclip].speaklist = speakobj;

                            // While a clip is open, the line gets a wait command. dSpeak checks
                            // commands first, so the line's text is shown for one tenth of the
                            // index value in seconds and its voice is not played. The clip's
                            // remaining time shrinks by the same amount.
                            if (lastplay != string.Empty)
                            {
                                dlwiersza = dlwiersza / 10;
                                lastplaytime -= dlwiersza;
                                lineParam[biezacyclip].Commands = "wait:" + dlwiersza.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                            }
                        }
                        break;
                    }
                }
            }
            // biezacyclip goes back to -1 because dSpeak increments before it reads.
            ilosclipow = biezacyclip + 1;
            if (ilosclipow > 0)
            {
                biezacyclip = -1;
                if (audioSource == null)
                {
                    audioSource = gameObject.AddComponent<AudioSource>();
                }
                // The first step starts after 0.01 s plus wait.
                czastrwania = 0.01F;
                StartCoroutine(dSpeak());
            }
        }

        /// <summary>
        /// Each run waits, plays one step, and starts a new coroutine for the next step. The chain
        /// ends at the exit step or when the steps run out, and either way talking goes back to 0.
        /// Steps with commands are matched by their first command. Other steps are matched by
        /// Playlist markers, and anything left is a spoken line.
        /// </summary>
        private IEnumerator dSpeak()
        {
            // The short extra delay is set only when no script is playing.
            if (Instance.talking == 0)
            {
                wait = 0.002F;
            }
            Instance.talking = 1;
            yield return new WaitForSeconds(czastrwania + wait);
            if (++biezacyclip < ilosclipow)
            {
                // Clears the saved animator state of every shortcut each step, so last_type only
                // describes an anim step in the current step.
                foreach (EvNode gv in ShortcutsInDialogs)
                {
                    gv.last_type = 0;
                }


                string[] commands = new string[0];
                if (lineParam[biezacyclip].Commands != string.Empty)
                {
                    commands = lineParam[biezacyclip].Commands.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                }
                // The length check requires a value after the colon, such as autocamera:on.
                if (commands.Length > 0 && commands[0].Length > 11 && commands[0].Substring(0, 11) == "autocamera:")
                {
                    string[] tmpstr = commands[0].Split(new[] { ":", "," }, StringSplitOptions.RemoveEmptyEntries);
                    // Any value other than on turns the automatic camera off and brings back the
                    // game camera.
                    if (tmpstr[1] == "on")
                    {
                        autocamera = 1;
                    }
                    else
                    {
                        autocamera = 0;
                        GameCamera.gameObject.SetActive(true);
                        if (CameraObject!=null)
                        {
                            CameraObject.gameObject.SetActive(false);
                        }
                    }
                    if (CameraObject != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam != null)
                    {
                        CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam.gameObject.SetActive(false);
                    }
                    // Control steps chain with no delay of their own. The next step still waits
                    // for wait before it runs.
                    czastrwania = 0;
                    StartCoroutine(dSpeak());
                }
                else if (commands.Length > 0 && commands[0].Length > 5 && commands[0].Substring(0, 5) == "mute:")
                {
                    // mute only affects speech clips, and the audio step below plays regardless of
                    // it.
                    DoCamera();
                    string[] tmpstr = commands[0].Split(new[] { ":", "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (tmpstr[1] == "on")
                    {
                        mute = true;
                    }
                    else
                    {
                        mute = false;
                    }
                    czastrwania = 0;
                    StartCoroutine(dSpeak());
                }
                else if (commands.Length > 0 && commands[0].Length > 9 && commands[0].Substring(0, 9) == "showtext:")
                {
                    DoCamera();
                    string[] tmpstr = commands[0].Split(new[] { ":", "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (tmpstr[1] == "on")
                    {
                        ShowTextOnScreen = true;
                    }
                    else
                    {
                        ShowTextOnScreen = false;
                    }
                    czastrwania = 0;
                    StartCoroutine(dSpeak());
                }
                else if (commands.Length > 0 && commands[0].Substring(0, 6) == "audio:")
                {
                    DoCamera();
                    clip = (AudioClip)Resources.Load(lineParam[biezacyclip].Playlist);
                    audioSource.clip = clip;
                    audioSource.Play();
                    czastrwania = 0;
                    StartCoroutine(dSpeak());
                }
                else if (commands.Length > 0 && commands[0].Substring(0, 5) == "wait:")
                {
                    DoCamera();
                    string[] tmpstr = commands[0].Split(new[] { ":", "," }, StringSplitOptions.RemoveEmptyEntries);
                    czastrwania = (float)System.Convert.ToDouble(tmpstr[1], System.Globalization.CultureInfo.InvariantCulture);
                    if (ShowTextOnScreen)
                    {
                        // When the speaker changes, the previous speaker's own text object is
                        // cleared and hidden.
                        if (biezacyclip > 0 && lineParam[biezacyclip - 1].speaklist != null && lineParam[biezacyclip - 1].speaklist != lineParam[biezacyclip].speaklist)
                        {
                            if (lineParam[biezacyclip - 1].speaklist.TextObject != null)
                            {
                                lineParam[biezacyclip - 1].speaklist.TextObject.GetComponent<Text>().text = string.Empty;
                                lineParam[biezacyclip - 1].speaklist.TextObject.SetActive(false);
                            }
                            if (lineParam[biezacyclip].speaklist == null && ShowTextOnScreen)
                            {
                                // Textlist is "shortcut;text", and the subtitle is all after the
                                // first ';'.
                                string[] texty = lineParam[biezacyclip].Textlist.Split(new char[] { ';' }, 2);
                                TextObject.GetComponent<Text>().color = FirstPersonTextColor;
                                if (texty.Length > 1)
                                {
                                    TextObject.GetComponent<Text>().text = texty[1];
                                }
                                else
                                {
                                    TextObject.GetComponent<Text>().text = string.Empty;
                                }
                                TextObject.SetActive(false);
                            }
                            else if (lineParam[biezacyclip].speaklist.TextObject != null)
                            {
                                TextObject.SetActive(false);
                            }
                        }

                        // Lines with no speaker object use the shared TextObject in
                        // FirstPersonTextColor.
                        if (lineParam[biezacyclip].speaklist == null && ShowTextOnScreen)
                        {
                            string[] texty = lineParam[biezacyclip].Textlist.Split(new char[] { ';' }, 2);
                            TextObject.GetComponent<Text>().color = FirstPersonTextColor;
                            if (texty.Length > 1)
                            {
                                TextObject.GetComponent<Text>().text = texty[1];
                            }
                            else
                            {
                                TextObject.GetComponent<Text>().text = string.Empty;
                            }
                            TextObject.SetActive(true);
                        }
                        else if (ShowTextOnScreen && lineParam[biezacyclip].speaklist.ShowTextOnScreen)
                        {
                            string[] texty = lineParam[biezacyclip].Textlist.Split(new char[] { ';' }, 2);
                            Text texton;
                            if (lineParam[biezacyclip].speaklist.TextObject != null)
                            {
                                //zerujemy bo moze cos innego gadaja
                                TextObject.GetComponent<Text>().text = string.Empty;
                                TextObject.SetActive(false);
                                if (biezacyclip > 0 && lineParam[biezacyclip - 1].speaklist != null && lineParam[biezacyclip - 1].speaklist.TextObject != null)
                                {
                                    lineParam[biezacyclip - 1].speaklist.TextObject.GetComponent<Text>().text = string.Empty;
                                    lineParam[biezacyclip - 1].speaklist.TextObject.SetActive(false);
                                }
                                lineParam[biezacyclip].speaklist.TextObject.SetActive(true);
                                texton = lineParam[biezacyclip].speaklist.TextObject.GetComponent<Text>();
                            }
                            else
                            {
                                texton = TextObject.GetComponent<Text>();
                                TextObject.SetActive(true);
                            }
                            texton.color = lineParam[biezacyclip].speaklist.TextColorInDialogs;
                            if (texty.Length > 1)
                            {
                                texton.text = texty[1];
                            }
                            else
                            {
                                texton.text = string.Empty;
                            }
                        }
                    }
                    StartCoroutine(dSpeak());
                }
                else if (lineParam[biezacyclip].Playlist == "[sleep]")
                {
                    czastrwania = float.Parse(lineParam[biezacyclip].Textlist);
                    StartCoroutine(dSpeak());
                }
                else if (lineParam[biezacyclip].Playlist == "[anim")
                {
                    DoCamera();
                    string[] parametry = lineParam[biezacyclip].Textlist.Split(new char[] { ',', ';', ']' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (parametry != null && parametry.Length > 0)
                    {
                        for (int i = 0; i < ShortcutsInDialogs.Count; i++)
                        {
                            // Nothing is animated unless CameraObject is set. Three arguments are
                            // needed.
                            if (ShortcutsInDialogs[i].varname == parametry[0] && CameraObject != null)
                            {
                                if (ShortcutsInDialogs[i].o_value != null && ShortcutsInDialogs[i].o_value.gameObject.GetComponent<Animator>() != null)
                                {
                                    Animator an = ShortcutsInDialogs[i].o_value.gameObject.GetComponent<Animator>();
                                    if (an != null)
                                    {
                                        if (parametry[2] == "true" || parametry[2] == "on" || parametry[2] == string.Empty)
                                        {
                                            ShortcutsInDialogs[i].last_type = 1;
                                            ShortcutsInDialogs[i].last_bool = an.GetBool(parametry[1]);
                                            an.SetBool(parametry[1], true);
                                        }
                                        else if (parametry[2] == "false" || parametry[2] == "off")
                                        {
                                            ShortcutsInDialogs[i].last_type = 1;
                                            ShortcutsInDialogs[i].last_bool = an.GetBool(parametry[1]);
                                            an.SetBool(parametry[1], false);
                                        }
                                        else if (parametry[2].Contains("."))
                                        {
                                            ShortcutsInDialogs[i].last_type = 2;
                                            ShortcutsInDialogs[i].last_float = an.GetFloat(parametry[1]);
                                            an.SetFloat(parametry[1], (float)Convert.ToDecimal(parametry[2], System.Globalization.CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            ShortcutsInDialogs[i].last_type = 3;
                                            ShortcutsInDialogs[i].last_int = an.GetInteger(parametry[1]);
                                            an.SetInteger(parametry[1], System.Convert.ToInt32(parametry[2]));
                                        }
                                    }
                                    // Stops at the first matching shortcut that has an Animator. A
                                    // match without an Animator logs and the search goes on.
                                    break;
                                }
                                else
                                {
                                    Debug.Log("error-animator not found:" + i);
                                }
                            }
                        }
                    }
                    czastrwania = 0;
                    StartCoroutine(dSpeak());
                }
                else if (lineParam[biezacyclip].Playlist == "[camera")
                {
                    DoCamera();
                    if (CameraObject != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam != null)
                    {
                        CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam.gameObject.SetActive(false);
                    }
                    string[] parametry = lineParam[biezacyclip].Textlist.Split(new char[] { ',', ':', ']' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (parametry != null && parametry.Length > 0)
                    {
                        for (int i = 0; i < ShortcutsInDialogs.Count; i++)
                        {
                            if (ShortcutsInDialogs[i].varname == parametry[0] && CameraObject != null)
                            {
                                GameCamera.gameObject.SetActive(false);
                                bool camzew = false;
                                foreach (Transform child in ShortcutsInDialogs[i].o_value.gameObject.transform)
                                {
                                    if (child.gameObject.GetComponent<Camera>() != null)
                                    {
                                        camzew = true;
                                        child.gameObject.SetActive(true);
                                        if (CameraObject != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null)
                                        {
                                            CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam = child.gameObject.GetComponent<Camera>();
                                        }
                                    }
                                }
                                if (camzew == false)
                                {
                                    CameraObject.gameObject.SetActive(true);
                                    if (CameraObject != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam != null)
                                    {
                                        CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam.gameObject.SetActive(false);
                                    }
                                    CameraObject.transform.parent.position = ShortcutsInDialogs[i].o_value.gameObject.transform.position;
                                    CameraObject.transform.position = ShortcutsInDialogs[i].o_value.gameObject.transform.position;
                                    CameraObject.transform.rotation = ShortcutsInDialogs[i].o_value.gameObject.transform.rotation;
                                    CameraObject.transform.rotation = CameraObject.transform.rotation * Quaternion.Euler(0, 225, 0);
                                    float dy = AngleAboutY(CameraObject.transform);
                                    float height = 1.3f;
                                    if (ShortcutsInDialogs[i].o_value.gameObject.GetComponent<CapsuleCollider>() != null)
                                    {
                                        height = ShortcutsInDialogs[i].o_value.gameObject.GetComponent<CapsuleCollider>().height * 0.7f;
                                    }
                                    else if (ShortcutsInDialogs[i].o_value.gameObject.GetComponent<BoxCollider>() != null)
                                    {
                                        height = ShortcutsInDialogs[i].o_value.gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.7f;
                                    }
                                    // A target at y = 2 with a 2 m capsule puts the camera at
                                    // 2 + 1.4 = 3.4.
                                    CameraObject.transform.position += new Vector3(Mathf.Sin(dy * Mathf.Deg2Rad) * 1, height, Mathf.Sin((dy - 90) * Mathf.Deg2Rad) * 1);
                                    if (parametry.Length >= 2 && parametry[1] != null)
                                    {
                                        // A second argument needs an Animation component on
                                        // CameraObject holding a clip of that name.
                                        CameraObject.GetComponent<Animation>().enabled = true;
                                        CameraObject.GetComponent<Animation>().Play(parametry[1]);
                                    }
                                }
                            }
                        }
                    }
                    czastrwania = 0.01F;
                    StartCoroutine(dSpeak());
                }
                else if (lineParam[biezacyclip].Playlist == "[wait]")
                {
                    czastrwania = float.Parse(lineParam[biezacyclip].Textlist);
                    StartCoroutine(dSpeak());
                }
                else if (lineParam[biezacyclip].Playlist == "[null]")
                {
                    DoCamera();
                    czastrwania = 0.01F;
                    StartCoroutine(dSpeak());
                }
                else if (lineParam[biezacyclip].Playlist == "[exit")
                {
                    // Restores the settings snapshotted in playvoicetxt, then hands control back
                    // to the dialogue graph, if a dialogue was started (PlayText needs none).
                    ShowTextOnScreen = StartShowTextOnScreen;
                    mute = startmute;
                    if (ShowTextOnScreen)
                    {
                        TextObject.GetComponent<Text>().text = string.Empty;
                        TextObject.SetActive(false);
                        if (lineParam[biezacyclip].speaklist != null && lineParam[biezacyclip].speaklist.TextObject != null)
                        {
                            lineParam[biezacyclip].speaklist.TextObject.GetComponent<Text>().text = string.Empty;
                            lineParam[biezacyclip].speaklist.TextObject.SetActive(false);
                        }
                    }

                    // The dialogue is analysed only after talking goes back to 0.
                    Instance.talking = 0;
                    if (Instance.Curr_Dialog != null) Instance.Curr_Dialog.Analyse();
                }
                else
                {
                    DoCamera();
                    if (ShowTextOnScreen)
                    {
                        if (biezacyclip > 0 && lineParam[biezacyclip - 1].speaklist != null && lineParam[biezacyclip - 1].speaklist != lineParam[biezacyclip].speaklist)
                        {
                            if (lineParam[biezacyclip - 1].speaklist.TextObject != null)
                            {
                                lineParam[biezacyclip - 1].speaklist.TextObject.GetComponent<Text>().text = string.Empty;
                                lineParam[biezacyclip - 1].speaklist.TextObject.SetActive(false);
                            }
                            if (lineParam[biezacyclip].speaklist == null && ShowTextOnScreen)
                            {
                                string[] texty = lineParam[biezacyclip].Textlist.Split(new char[] { ';' }, 2);
                                TextObject.GetComponent<Text>().color = FirstPersonTextColor;
                                if (texty.Length > 1)
                                {
                                    TextObject.GetComponent<Text>().text = texty[1];
                                }
                                else
                                {
                                    TextObject.GetComponent<Text>().text = string.Empty;
                                }
                                TextObject.SetActive(true);
                            }
                            else if (lineParam[biezacyclip].speaklist.TextObject != null)
                            {
                                TextObject.SetActive(false);
                            }
                        }

                        if (lineParam[biezacyclip].speaklist == null && ShowTextOnScreen)
                        {
                            string[] texty = lineParam[biezacyclip].Textlist.Split(new char[] { ';' }, 2);
                            TextObject.GetComponent<Text>().color = FirstPersonTextColor;
                            if (texty.Length > 1)
                            {
                                TextObject.GetComponent<Text>().text = texty[1];
                            }
                            else
                            {
                                TextObject.GetComponent<Text>().text = string.Empty;
                            }
                            TextObject.SetActive(true);
                        }
                        else if (ShowTextOnScreen && lineParam[biezacyclip].speaklist.ShowTextOnScreen)
                        {
                            string[] texty = lineParam[biezacyclip].Textlist.Split(new char[] { ';' }, 2);
                            Text texton;
                            if (lineParam[biezacyclip].speaklist.TextObject != null)
                            {
                                //zerujemy bo moze cos innego gadaja
                                TextObject.GetComponent<Text>().text = string.Empty;
                                TextObject.SetActive(false);
                                if (biezacyclip > 0 && lineParam[biezacyclip - 1].speaklist != null && lineParam[biezacyclip - 1].speaklist.TextObject != null)
                                {
                                    lineParam[biezacyclip - 1].speaklist.TextObject.GetComponent<Text>().text = string.Empty;
                                    lineParam[biezacyclip - 1].speaklist.TextObject.SetActive(false);
                                }
                                lineParam[biezacyclip].speaklist.TextObject.SetActive(true);
                                texton = lineParam[biezacyclip].speaklist.TextObject.GetComponent<Text>();
                            }
                            else
                            {
                                texton = TextObject.GetComponent<Text>();
                                TextObject.SetActive(true);
                            }
                            texton.color = lineParam[biezacyclip].speaklist.TextColorInDialogs;
                            // Spoken lines always hold a semicolon in Textlist, so texty[1] exists
                            // here.
                            texton.text = texty[1];
                        }
                    }

                    if (lineParam[biezacyclip].Playlist != string.Empty)
                    {
                        clip = (AudioClip)Resources.Load(lineParam[biezacyclip].Playlist);
                        audioSource.clip = clip;
                        // mute only stops playback. The clip length still sets the delay, so
                        // timing does not change.
                        if (mute == false)
                        {
                            audioSource.Play();
                        }
                        // When the clip is missing or has zero length, the delay keeps the value
                        // from the previous step.
                        if (audioSource != null && audioSource.clip != null && audioSource.clip.length > 0)
                        {
                            czastrwania = audioSource.clip.length;
                        }
                        StartCoroutine(dSpeak());
                    }
                }
            }
            else
            {
                Instance.talking = 0;
            }
        }
        /// <summary>
        /// With autocamera on and a speaker set, moves the view to the speaker: camera children of
        /// the speaker are turned on, or else CameraObject is turned 160 degrees and moved one unit
        /// sideways and up by the capsule height. Steps whose speaker has the same
        /// ShortcutInDialogs as the previous step keep the camera.
        /// </summary>
        private void DoCamera()
        {
            if (autocamera > 0 && lineParam[biezacyclip].speaklist != null)
            {
                string[] parametry;
                bool move = true;
                // The comparison starts at the third step (biezacyclip > 1), so the first two
                // steps always move the camera.
                if (biezacyclip > 1 && lineParam[biezacyclip - 1].speaklist != null && lineParam[biezacyclip - 1].speaklist.ShortcutInDialogs == lineParam[biezacyclip].speaklist.ShortcutInDialogs)
                {
                    move = false;
                }
                else
                {
                    if (biezacyclip == 0)
                    {
                        move = true;
                    }
                }
                if (move)
                {
                    // The shortcut name is the only argument, so the Animation branch below does
                    // not run here.
                    parametry = new string[] { lineParam[biezacyclip].speaklist.ShortcutInDialogs };
                    for (int i = 0; i < ShortcutsInDialogs.Count; i++)
                    {
                        if (ShortcutsInDialogs[i].varname == parametry[0] && CameraObject != null)
                        {
                            GameCamera.gameObject.SetActive(false);
                            bool camzew = false;
                            foreach (Transform child in ShortcutsInDialogs[i].o_value.gameObject.transform)
                            {
                                if (child.gameObject.GetComponent<Camera>() != null)
                                {
                                    camzew = true;
                                    child.gameObject.SetActive(true);
                                    if (CameraObject != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null)
                                    {
                                        CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam = child.gameObject.GetComponent<Camera>();
                                    }
                                }
                            }
                            if (camzew == false)
                            {
                                CameraObject.gameObject.SetActive(true);
                                if (CameraObject != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam != null)
                                {
                                    CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam.gameObject.SetActive(false);
                                }
                                CameraObject.transform.parent.position = ShortcutsInDialogs[i].o_value.gameObject.transform.position;
                                CameraObject.transform.position = ShortcutsInDialogs[i].o_value.gameObject.transform.position; ;
                                CameraObject.transform.rotation = ShortcutsInDialogs[i].o_value.gameObject.transform.rotation;
                                CameraObject.transform.rotation = CameraObject.transform.rotation * Quaternion.Euler(0, 160, 0);
                                float dy = AngleAboutY(CameraObject.transform);
                                // Only a capsule collider changes the height here; otherwise it
                                // stays 1.3.
                                float height = 1.3f;
                                if (ShortcutsInDialogs[i].o_value.gameObject.GetComponent<CapsuleCollider>() != null)
                                {
                                    height = ShortcutsInDialogs[i].o_value.gameObject.GetComponent<CapsuleCollider>().height * 0.7f;
                                }
                                CameraObject.transform.position += new Vector3(Mathf.Sin(dy * Mathf.Deg2Rad) * 1, height, Mathf.Sin((dy - 90) * Mathf.Deg2Rad) * 1);
                                if (parametry.Length >= 2 && parametry[1] != null)
                                {
                                    CameraObject.GetComponent<Animation>().enabled = true;
                                    CameraObject.GetComponent<Animation>().Play(parametry[1]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same placement as DoCamera, except the comparison starts at the second step and the
        /// vertical offset adds the current y again. With a target at y = 1 and a 2 m capsule, the
        /// camera ends at y = 1 + 1 + 1.4 = 3.4, against 2.4 from DoCamera.
        /// </summary>
        private void DoCameraOld()
        {
            if (autocamera > 0 && lineParam[biezacyclip].speaklist != null)
            {
                string[] parametry;
                bool move = true;
                if (biezacyclip > 0 && lineParam[biezacyclip - 1].speaklist != null && lineParam[biezacyclip - 1].speaklist.ShortcutInDialogs == lineParam[biezacyclip].speaklist.ShortcutInDialogs)
                {
                    move = false;
                }
                else
                {
                    if (biezacyclip == 0)
                    {
                        move = true;
                    }
                }
                if (move)
                {
                    parametry = new string[] { lineParam[biezacyclip].speaklist.ShortcutInDialogs };
                    for (int i = 0; i < ShortcutsInDialogs.Count; i++)
                    {
                        if (ShortcutsInDialogs[i].varname == parametry[0] && CameraObject != null)
                        {
                            GameCamera.gameObject.SetActive(false);
                            bool camzew = false;
                            foreach (Transform child in ShortcutsInDialogs[i].o_value.gameObject.transform)
                            {
                                if (child.gameObject.GetComponent<Camera>() != null)
                                {
                                    camzew = true;
                                    child.gameObject.SetActive(true);
                                    if (CameraObject != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null)
                                    {
                                        CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam = child.gameObject.GetComponent<Camera>();
                                    }
                                }
                            }
                            if (camzew == false)
                            {
                                CameraObject.gameObject.SetActive(true);
                                if (CameraObject != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>() != null && CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam != null)
                                {
                                    CameraObject.gameObject.GetComponent<WelnerixCameraSettings>().TempCam.gameObject.SetActive(false);
                                }
                                CameraObject.transform.parent.position = ShortcutsInDialogs[i].o_value.gameObject.transform.position;
                                CameraObject.transform.position = ShortcutsInDialogs[i].o_value.gameObject.transform.position; ;
                                CameraObject.transform.rotation = ShortcutsInDialogs[i].o_value.gameObject.transform.rotation;
                                CameraObject.transform.rotation = CameraObject.transform.rotation * Quaternion.Euler(0, 160, 0);
                                float dy = AngleAboutY(CameraObject.transform);
                                float height = 1.3f;
                                if (ShortcutsInDialogs[i].o_value.gameObject.GetComponent<CapsuleCollider>() != null)
                                {
                                    height = ShortcutsInDialogs[i].o_value.gameObject.GetComponent<CapsuleCollider>().height * 0.7f;
                                }
                                CameraObject.transform.position += new Vector3(Mathf.Sin(dy * Mathf.Deg2Rad) * 1, CameraObject.transform.position.y + height, Mathf.Sin((dy - 90) * Mathf.Deg2Rad) * 1);
                                if (parametry.Length >= 2 && parametry[1] != null)
                                {
                                    CameraObject.GetComponent<Animation>().enabled = true;
                                    CameraObject.GetComponent<Animation>().Play(parametry[1]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a Lua condition into a snippet that sets the global rezdzialania to '1' or '0',
        /// then runs it through the current dialogue. For example, gold &gt; 5 becomes if gold &gt;
        /// 5 then rezdzialania='1' else rezdzialania='0' end. Only the string "1" counts as true.
        /// Curr_Dialog must be set.
        /// </summary>
        public bool implif(string txt)
        {
            string rez = "0";
            txt = @"
			rezdzialania='0'
			if " + txt + " then rezdzialania='1' else rezdzialania='0' end";
            Curr_Dialog.DoStringC(txt, false);
            // The result is read from env's globals, and the snippet resets it to '0' before the
            // test.
            rez = env.GetString("rezdzialania");
            if (rez == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs Lua source directly in the shared state, without the dialogue wrapper.
        /// </summary>
        public void DoScript(string source)
        {
            env.DoString(source);
        }

        /// <summary>
        /// Clears the shared subtitle and hides every choice button. AlternativeObjects must not
        /// contain null entries.
        /// </summary>
        public void EndConversation(string txt)
        {
            Debug.Log("[end]");
            TextObject.GetComponent<Text>().text = string.Empty;
            foreach (GameObject go in AlternativeObjects)
            {
                go.SetActive(false);
            }
        }

        /// <summary>
        /// Asks LateUpdate for one burst of markers with the current lifetime.
        /// </summary>
        public void FImHere()
        {
            ShowImhere = true;
        }

        /// <summary>
        /// The lifetime applies to this burst only, and LateUpdate resets it to 3 afterwards.
        /// </summary>
        public void ShowInteractiveObject(float time)
        {
            ShowImhere = true;
            timeShowImhere = time;
        }

        public void SetCameraType(int type)
        {
            if (GameCamera != null && GameCamera.GetComponent<WelnerixCamera>() != null)
            {
                GameCamera.GetComponent<WelnerixCamera>().SetCameraType(type);
            }
        }

        /// <summary>
        /// Type 0 hides the crosshair. Any other type shows it only when the selected character's
        /// setting_TargetInTheMiddleOfTheScreen is true, and otherwise leaves it unchanged.
        /// </summary>
        public void SetCameraCrossHair(int type)
        {
            if (GameCamera != null && GameCamera.GetComponent<WelnerixCamera>() != null)
            {
                if (type == 0)
                {
                    GameCamera.GetComponent<WelnerixCamera>().drawCrosshair = false;
                }
                else
                {
                    if (Selected != null && Selected[0] != null && Selected[0].GetComponent<WelnerixEvent>().setting_TargetInTheMiddleOfTheScreen)
                    {
                        GameCamera.GetComponent<WelnerixCamera>().drawCrosshair = true;
                    }
                }
            }
        }

        /// <summary>
        /// Plays the clip once on a temporary child object, which is destroyed after the clip's
        /// length. The local source hides the field of the same name, so the background source is
        /// not touched.
        /// </summary>
        public void PlayAudio(AudioClip BClip)
        {
            if (BClip == null)
            {
                return;
            }
            GameObject go = new GameObject("forAudio");
            go.transform.parent = this.transform;
            AudioSource BackgroundAudioSource = go.AddComponent<AudioSource>();
            BackgroundAudioSource.clip = BClip;
            BackgroundAudioSource.loop = false;
            BackgroundAudioSource.Play();
            Destroy(go, BClip.length);
        }

        #endregion Dialog playing
        #region Prefab and spawn system

        /// <summary>
        /// Counts checkObj as a prefab when it is not among the objects FindObjectsOfType returns.
        /// </summary>
        public bool IsPrefabOld(UnityEngine.GameObject checkObj)
        {
            UnityEngine.GameObject[] go = FindObjectsOfType<UnityEngine.GameObject>();
            foreach (GameObject item in go)
            {
                if (item == checkObj)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves checkObj to the last sibling position. If the index is still 0, it has no
        /// siblings. The temporary object is parented beside it first, so an object placed in the
        /// scene has at least one sibling and a nonzero index. The original order is restored, and
        /// the temporary object is destroyed either way.
        /// </summary>
        public bool IsPrefab(UnityEngine.GameObject checkObj)
        {
            UnityEngine.Transform checkObjTransform = checkObj.transform;
            UnityEngine.GameObject tempParent = new UnityEngine.GameObject();
            try
            {
                tempParent.transform.parent = checkObjTransform.parent;
                int origSiblingIndex = checkObjTransform.GetSiblingIndex();
                checkObjTransform.SetSiblingIndex(int.MaxValue);
                if (checkObjTransform.GetSiblingIndex() == 0)
                {
                    return true;
                }

                checkObjTransform.SetSiblingIndex(origSiblingIndex);
                return false;
            }
            finally
            {
                UnityEngine.Object.Destroy(tempParent);
            }
        }

        /// <summary>
        /// Always instantiates, then places it one unit in front of pos, raised by height, and moved
        /// by offset: position -= (sin dy, -height, sin(dy-90)) - offset. pos at y = 0 with a 2 m
        /// capsule gives y = 1.4.
        /// </summary>
        public GameObject SpawnForLaunch(GameObject what0, GameObject pos, Vector3 offset)
        {
            GameObject what = null;
            if (true)
            {
                what = Instantiate(what0, pos.transform.position, pos.transform.localRotation);
                what.gameObject.transform.position = pos.transform.position;
                what.gameObject.transform.localRotation = pos.transform.localRotation;
                what.SetActive(true);
            }

            float dy = AngleAboutY(pos.transform);
            float height = 1.3f;
            if (pos.gameObject.GetComponent<CapsuleCollider>() != null)
            {
                height = pos.gameObject.GetComponent<CapsuleCollider>().height * 0.7f;
            }
            else if (pos.gameObject.GetComponent<BoxCollider>() != null)
            {
                height = pos.gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.7f;
            }
            what.transform.position -= new Vector3(Mathf.Sin(dy * Mathf.Deg2Rad) * 1, -height, Mathf.Sin((dy - 90) * Mathf.Deg2Rad) * 1) - offset;

            return what;
        }


        /// <summary>
        /// A prefab is copied and the copy is placed. A scene object is moved and activated itself,
        /// so the returned object may be the argument. rot is a look direction with world up, not
        /// Euler angles.
        /// </summary>
        public UnityEngine.GameObject Spawn(UnityEngine.GameObject what, Vector3 pos, Vector3 rot)
        {
            UnityEngine.GameObject what2 = null;

            if (IsPrefab(what))
            {
                what2 = Instantiate(what, pos, Quaternion.LookRotation(rot, Vector3.up));
                what2.SetActive(true);
                return what2;
            }

            what.gameObject.transform.position = pos;
            what.gameObject.transform.localRotation = Quaternion.LookRotation(rot, Vector3.up);
            what.SetActive(true);
            return what;
        }

        /// <summary>
        /// Like Spawn, but it places the object at another object's position, and a prefab copy
        /// with WelnerixEvent records its source prefab in myprefab.
        /// </summary>
        public UnityEngine.GameObject SpawnToObjectR(UnityEngine.GameObject what, UnityEngine.GameObject pos, Vector3 rot)
        {
            UnityEngine.GameObject what2 = null;
            if (IsPrefab(what))
            {
                what2 = Instantiate(what, pos.transform.position, Quaternion.LookRotation(rot, new Vector3(0, 1, 0)));
                if (what2.GetComponent<WelnerixEvent>())
                {
                    what2.GetComponent<WelnerixEvent>().myprefab = what;
                }
                what2.SetActive(true);
                return what2;
            }

            what.gameObject.transform.position = pos.transform.position;
            what.gameObject.transform.localRotation = Quaternion.LookRotation(rot, new Vector3(0, 1, 0));
            what.SetActive(true);
            return what;
        }


        /// <summary>
        /// Uses pos's localRotation as a world rotation. The two are equal only when pos has no
        /// parent, or its parent is not rotated.
        /// </summary>
        public UnityEngine.GameObject SpawnToObject(UnityEngine.GameObject what, UnityEngine.GameObject pos)
        {
            UnityEngine.GameObject what2 = null;
            if (IsPrefab(what))
            {
                what2 = Instantiate(what, pos.transform.position, pos.transform.localRotation);
                what2.SetActive(true);
                return what2;
            }

            what.gameObject.transform.position = pos.transform.position;
            what.gameObject.transform.localRotation = pos.transform.localRotation;

            what.SetActive(true);
            return what;
        }

        public Vector3 GetVector3(float x, float y, float z)
        {
            Vector3 wekt = new Vector3(x, y, z);
            return wekt;
        }


        /// <summary>
        /// The four window helpers forward to a WelnerixInventory on this same object and do
        /// nothing when there is none.
        /// </summary>
        public void ShowInventory(GameObject obj)
        {
            if (this.gameObject.GetComponent<WelnerixInventory>() != null)
            {
                this.gameObject.GetComponent<WelnerixInventory>().ShowInventory(obj);
            }
        }

        public void ShowCrafting(GameObject obj)
        {
            if (this.gameObject.GetComponent<WelnerixInventory>() != null)
            {
                this.gameObject.GetComponent<WelnerixInventory>().ShowCrafting(obj);
            }
        }

        public void ShowVendor(GameObject obj)
        {
            if (this.gameObject.GetComponent<WelnerixInventory>() != null)
            {
                this.gameObject.GetComponent<WelnerixInventory>().ShowVendor(obj);
            }
        }

        public void ShowEquipment(GameObject obj)
        {
            if (this.gameObject.GetComponent<WelnerixInventory>() != null)
            {
                this.gameObject.GetComponent<WelnerixInventory>().ShowEquipment(obj);
            }
        }

        /// <summary>
        /// Moves the named item from s to t and sets t as its Owner. Both objects need
        /// WelnerixEvent, and s must hold the item, since aitem is used without a null check.
        /// </summary>
        public void GiveItem(string item, GameObject s, UnityEngine.GameObject t)
        {
            if (s != null && s.GetComponent<WelnerixEvent>() != null && t != null && t.GetComponent<WelnerixEvent>() != null)
            {
                WelnerixEvent aitem = (WelnerixEvent)s.GetComponent<WelnerixEvent>().GetItem(item);
                t.GetComponent<WelnerixEvent>().AddItem(aitem);
                s.GetComponent<WelnerixEvent>().RemoveItem(aitem);
                aitem.SetWelnerixInternalValues("Owner", t.GetComponent<WelnerixEvent>());
            }
        }

        /// <summary>
        /// For each of count units, the item is taken from s's items. t's Supplies must cover every
        /// entry of its Price, matched by symbol. The price is then moved from t's Supplies to s's
        /// Supplies (as a clone when s has no entry yet), and the item passes from s to t.
        /// </summary>
        public int BuyItem(string item, int count, GameObject s, UnityEngine.GameObject t)
        {
            for (int i = 0; i < count; i++)
            {
                if (s != null && s.GetComponent<WelnerixEvent>() != null && t != null && t.GetComponent<WelnerixEvent>() != null)
                {
                    WelnerixObjCommon buyer = s.GetComponent<WelnerixEvent>();
                    WelnerixObjCommon seller = t.GetComponent<WelnerixEvent>();
                    WelnerixObjCommon aitem = buyer.GetItem(item);
                    foreach (WelnerixIngredient ib in aitem.Price)
                    {
                        bool found = false;
                        foreach (WelnerixIngredient ibb in seller.Supplies)
                        {
                            if (ibb.symbol == ib.symbol)
                            {
                                found = true;
                                if (ibb.quantity >= ib.quantity)
                                {

                                }
                                else
                                {
                                    // Returns -1 at the first unit that cannot be paid, keeping
                                    // the units already moved. A price of 3 with 7 in supply and
                                    // count 3 moves two units (7 to 4 to 1), and the third unit
                                    // fails.
                                    return -1;
                                }
                            }
                        }
                        if (!found)
                        {
                            return -1;
                        }
                    }
                    foreach (WelnerixIngredient ib in aitem.Price)
                    {
                        foreach (WelnerixIngredient ibb in seller.Supplies)
                        {
                            if (ibb.symbol == ib.symbol)
                            {
                                // Every supply entry with a matching symbol is charged, so
                                // duplicate symbols in t's Supplies are each reduced by the full
                                // price.
                                ibb.quantity -= ib.quantity;
                                bool found = false;
                                foreach (WelnerixIngredient ibb2 in buyer.Supplies)
                                {
                                    if (ibb2.symbol == ib.symbol)
                                    {
                                        ibb2.quantity += ib.quantity;
                                        found = true;
                                    }
                                }
                                if (!found)
                                {
                                    buyer.Supplies.Add(ib.Clone());
                                }
                            }
                        }
                    }
                    buyer.RemoveItem(aitem);
                    seller.TakeItem(aitem);
                }
            }
            // 0 is also returned when s or t is missing or lacks WelnerixEvent, in which case
            // nothing was moved.
            return 0;
        }


        public void ShowInventory(WelnerixEvent obj)
        {
            if (this.gameObject.GetComponent<WelnerixInventory>() != null)
            {
                this.gameObject.GetComponent<WelnerixInventory>().ShowInventory(obj.gameObject);
            }
        }

        public void ShowCrafting(WelnerixEvent obj)
        {
            if (this.gameObject.GetComponent<WelnerixInventory>() != null)
            {
                this.gameObject.GetComponent<WelnerixInventory>().ShowCrafting(obj.gameObject);
            }
        }

        public void ShowVendor(WelnerixEvent obj)
        {
            if (this.gameObject.GetComponent<WelnerixInventory>() != null)
            {
                this.gameObject.GetComponent<WelnerixInventory>().ShowVendor(obj.gameObject);
            }
        }

        public void ShowEquipment(WelnerixEvent obj)
        {
            if (this.gameObject.GetComponent<WelnerixInventory>() != null)
            {
                this.gameObject.GetComponent<WelnerixInventory>().ShowEquipment(obj.gameObject);
            }
        }



        public void ActiveObj(GameObject obj, bool v)
        {
            obj.gameObject.SetActive(v);
        }

        /// <summary>
        /// Builds an accessor name from a VariableTypeEvent value, such as AsFloat. An unknown type
        /// gives just As.
        /// </summary>
        public string TypeToName(int type)
        {
            string wynik = "As";
            if (type == (int)VariableTypeEvent.String)
            {
                wynik = wynik + "String";
            }
            else if (type == (int)VariableTypeEvent.WelnerixEvent)
            {
                wynik = wynik + "WelnerixEvent";
            }
            else if (type == (int)VariableTypeEvent.Float)
            {
                wynik = wynik + "Float";
            }
            else if (type == (int)VariableTypeEvent.GameObject)
            {
                wynik = wynik + "GameObject";
            }
            else if (type == (int)VariableTypeEvent.Vector3)
            {
                wynik = wynik + "Vector3";
            }
            else if (type == (int)VariableTypeEvent.Vector2)
            {
                wynik = wynik + "Vector2";
            }
            else if (type == (int)VariableTypeEvent.Bool)
            {
                wynik = wynik + "Bool";
            }
            else if (type == (int)VariableTypeEvent.AudioClip)
            {
                wynik = wynik + "AudioClip";
            }
            return wynik;
        }


        #endregion Prefab and spawn system

        #region Modal panel

        /// <summary>
        /// Opens the shared modal panel with the text and only a cancel callback.
        /// </summary>
        public void MsgBox(string txt)
        {
            // shortcut for the Modal Panel singlton
            modalPanel = ModalPanel.Instance();

            modalPanel.Choice(txt, null, null, MsgBoxCancelFunction);
        }

        void MsgBoxYesFunction()
        {
        }

        void MsgBoxNoFunction()
        {
        }

        void MsgBoxCancelFunction()
        {
        }

        #endregion Modal panel

        /// <summary>
        /// Shows one copy of obj under "/Welnerix/Camera Equipment", replacing the previous copy.
        /// It is untagged so the tag searches in LateUpdate skip it. Its Detector_ children are
        /// switched off and its body is made kinematic so it stays still. The local position is set
        /// after parenting.
        /// </summary>
        public void ShowInCameraEquipment(WelnerixEvent obj)
        {
            if (inequipment)
            {
                Destroy(inequipment.gameObject);
            }
            inequipment = Instantiate(obj, new Vector3(0, -1.5f, 0), Quaternion.LookRotation(new Vector3(0, 200f, 0), new Vector3(0, 1, 0)));
            inequipment.transform.SetParent(GameObject.Find("/Welnerix/Camera Equipment").transform);
            inequipment.gameObject.tag = "Untagged";
            foreach (Transform child in inequipment.transform)
            {
                if (child.gameObject.name.Contains("Detector_"))
                {
                    child.gameObject.SetActive(false);
                }
            }
            if (inequipment.GetComponent<Rigidbody>())
            {
                inequipment.GetComponent<Rigidbody>().isKinematic = true;
            }
            inequipment.transform.localPosition = new Vector3(0, -1.5f, 2f);
            inequipment.transform.localEulerAngles = new Vector3(0, 200f, 0);
        }

        /// <summary>
        /// Hides the object menu after 0.5 s. Each call starts its own delayed hide.
        /// </summary>
        public void OffMenuForObject()
        {
            StartCoroutine(OffMenuForObject_C());
        }

        IEnumerator OffMenuForObject_C()
        {
            yield return new WaitForSeconds(0.5f);
            MenuForObject.SetActive(false);
        }

        /// <summary>
        /// Delays in dSpeak and the fade count scaled time, so 0 pauses a running script and fade.
        /// </summary>
        public void TimeScale(float v)
        {
            Time.timeScale = v;
        }

        /// <summary>
        /// Closes the fight and action menus, then clicks the object stored as
        /// ClosestInterativeObject on the selected character, if any, by calling its OnClick event.
        /// </summary>
        public void RunObjectClickAction()
        {
            if (MenuForFight)
            {
                MenuForFight.SetActive(false);
            }
            if (MenuForAction)
            {
                MenuForAction.SetActive(false);
            }
            GameObject takiobj = Selected[0].GetComponent<WelnerixEvent>().GetGOInternalValues("ClosestInterativeObject");
            if (takiobj)
            {
                takiobj.GetComponent<WelnerixEvent>().CallEvent("OnClick", string.Empty);
            }
        }

        /// <summary>
        /// Only an empty schemat is checked. Any other value returns false. The result is true when
        /// any inventory-related window, the modal panel or the first choice button is visible,
        /// which keeps Update from sending world clicks. Without a WelnerixInventory on Instance,
        /// the result is false even when the modal panel is open.
        /// </summary>
        public bool CheckActiveWindows(string schemat)
        {
            if (schemat == string.Empty)
            {
                if (ai == null)
                {
                    ai = Instance.GetComponent<WelnerixInventory>();
                }
                if (ai != null)
                {
                    if (ai.InventoryWindow != null && ai.InventoryWindow.activeSelf == true ||
                        ai.CraftingWindow != null && ai.CraftingWindow.activeSelf == true ||
                        ai.SkillsTree != null && ai.SkillsTree.activeSelf == true ||
                        ai.JournalWindow != null && ai.JournalWindow.activeSelf == true ||
                        ai.PreviewMenuInventory != null && ai.PreviewMenuInventory.activeSelf == true ||
                        ai.VendorWindow != null && ai.VendorWindow.activeSelf == true ||
                        Instance.modalPanel != null && Instance.modalPanel.modalPanelObject.activeSelf == true ||
                        Instance.AlternativeObjects.Count > 0 && Instance.AlternativeObjects[0] != null && Instance.AlternativeObjects[0].gameObject.activeSelf == true)
                    {
                        //jezeli ktore to okienka to brak klikow w ziemie
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// A go starting with '/' is a full path; otherwise the HUD root is tried first. Either way
        /// Find(go) is the fallback.
        /// </summary>
        public void TextHUD(string go, string text)
        {
            GameObject pom = null;
            // go must not be empty, since its first character is read.
            if (go.Substring(0, 1) == "/")
            {
                pom = GameObject.Find(go);
            }
            else
            {
                pom = GameObject.Find("/Welnerix/WelnerixHUDPOIUI/" + go);
            }
            if (pom == null)
            {
                pom = GameObject.Find(go);
            }

            if (pom != null)
            {
                Text tt = pom.GetComponent<Text>();
                if (tt != null)
                {
                    // The text is translated before it is shown.
                    tt.text = dTtranslate(text);
                }
            }
        }

        /// <summary>
        /// Finds the Text as TextHUD does, shows the translated text at full alpha, and starts a
        /// fade that holds for fadetime seconds before the 2 s fade. A fadetime of 0 or less keeps
        /// the text. A second call while a fade runs starts a second fade on the same Text.
        /// </summary>
        public void TextHUDFadeOut(string go, string text, float fadetime)
        {
            GameObject pom = null;
            if (go.Substring(0, 1) == "/")
            {
                pom = GameObject.Find(go);
            }
            else
            {
                pom = GameObject.Find("/Welnerix/WelnerixHUDPOIUI/" + go);
            }
            if (pom == null)
            {
                pom = GameObject.Find(go);
            }
            if (pom != null)
            {
                Text tt = pom.GetComponent<Text>();
                if (tt != null)
                {
                    tt.text = dTtranslate(text);
                    tt.color = new Color(tt.color.r, tt.color.g, tt.color.b, 1f);
                    if (fadetime > 0)
                    {
                        StartCoroutine(FadeOutCR(tt, fadetime));
                    }
                }
            }
        }

        /// <summary>
        /// Holds full alpha for startfade seconds, then fades over duration. With startfade 2,
        /// alpha is 1 at 2 s, 0.5 at 3 s and 0 at 4 s. The text is then cleared and alpha set back
        /// to 1.
        /// </summary>
        IEnumerator FadeOutCR(Text FadeOutText, float startfade)
        {
            //Initial Setup
            float duration = 2f;
            // currentTime grows by Time.deltaTime, so the fade follows scaled time and holds while
            // Time.timeScale is 0.
            float currentTime = 0f;

            //Loop over gameTime and use the various pieces above to calculate the Color of the object we're fading out
            while (currentTime < duration + startfade)
            {
                if (currentTime > startfade)
                {
                    //Calculate the color interpolation here
                    float alpha = Mathf.Lerp(1f, 0f, (currentTime - startfade) / duration);
                    FadeOutText.color = new Color(FadeOutText.color.r, FadeOutText.color.g, FadeOutText.color.b, alpha);
                }
                //Incremenet the loop
                currentTime += Time.deltaTime;
                //Yield until next iteration
                yield return null;
            }
            FadeOutText.text = string.Empty;
            FadeOutText.color = new Color(FadeOutText.color.r, FadeOutText.color.g, FadeOutText.color.b, 1f);

            yield break;
        }

        /// <summary>
        /// Returns the button state only for names listed in lockaxis. Every other name reads as
        /// not pressed.
        /// </summary>
        public bool InputGetButton(string axis)
        {
            for (int i0 = 0; i0 < lockaxis.Count; i0++)
            {
                if (axis == lockaxis[i0])
                {
                    return Input.GetButton(axis);
                }
            }
            return false;
        }

        /// <summary>
        /// Reports the aim flag of the game camera's WelnerixCamera, or false when the camera or
        /// that component is missing.
        /// </summary>
        public bool IsAimMode()
        {
            if (GameCamera != null && GameCamera.GetComponent<WelnerixCamera>() != null)
            {
                return GameCamera.GetComponent<WelnerixCamera>().aim;
            }
            else
            {
                return false;
            }
        }
        public bool IsMobileMode() {
            return ismobile;
        }
    }
}
