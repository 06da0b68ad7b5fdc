// The engine's part of running the Welnerix scripts: the frame loop, the player's devices, and what
// the player sees change on screen (log lines, texts, windows).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WelnerixHost
{
    /// <summary>
    /// Drives a loaded scene frame by frame from text device actions. It reports what changed by
    /// comparing the current scene with snapshots kept in the dictionaries below, so each change is
    /// reported once.
    /// </summary>
    public class Host : IDisposable
    {
        /// <summary>
        /// Each Frame advances the engine by this much, so "wait 1" keeps adding 1/30 to t while t
        /// &lt; 1, which runs about 30 frames; "wait 0" runs none.
        /// </summary>
        public const float FrameTime = 1f / 30f;
        /// <summary>
        /// Collects lines from Debug.Logged and the change notes from Look, in the order they
        /// happen, until Output drains them.
        /// </summary>
        readonly List<string> log = new List<string>();
        /// <summary>
        /// The last text reported for each Text, kept so that only a changed text is noted again.
        /// </summary>
        readonly Dictionary<Text, string> shownTexts = new Dictionary<Text, string>();
        /// <summary>
        /// The last active state seen for each window; only a flip from one state to the other is
        /// noted.
        /// </summary>
        readonly Dictionary<GameObject, bool> shownWindows = new Dictionary<GameObject, bool>();
        /// <summary>
        /// The last reported position of each tracked transform; a kinematic body stays tracked
        /// once it has an entry here.
        /// </summary>
        readonly Dictionary<Transform, Vector3> shownPlaces = new Dictionary<Transform, Vector3>();
        /// <summary>
        /// The last target name reported for each quest marker, or "nothing".
        /// </summary>
        readonly Dictionary<Welnerix.PointOfInterestMarker, string> shownMarkers = new Dictionary<Welnerix.PointOfInterestMarker, string>();
        /// <summary>
        /// Stays false until the first Output returns, so the positions seen in that call are only
        /// recorded, not reported.
        /// </summary>
        bool booted;
        /// <summary>
        /// The roots returned by SceneLoader.Load. Look and Gui search only below these, and an
        /// entry compares to null once its object is destroyed.
        /// </summary>
        readonly List<GameObject> roots;

        public Host(string scene)
        {
            Engine.Reset();
            // Subscribing before the scene is loaded means messages logged while the scene is
            // built and activated are caught too.
            Debug.Logged += log.Add;
            roots = SceneLoader.Load(scene);
            // One frame runs before anything is read, so the scripts started by activation have
            // run once when the first snapshot is taken.
            Frame();
            log.AddRange(Output()); // what the first frame shows stays pending for the first read
        }

        /// <summary>
        /// Removes the handler added in the constructor, so this host's log stops receiving
        /// messages.
        /// </summary>
        public void Dispose() { Debug.Logged -= log.Add; }

        /// <summary>Runs one device action, then returns what the player saw change.</summary>
        public List<string> Do(string line)
        {
            // Splits off the first word as the action. "slide Volume 0.5" gives "slide" and the
            // argument "Volume 0.5"; a line of one word gives an empty argument.
            string[] w = line.Trim().Split(new[] { ' ' }, 2);
            string arg = w.Length > 1 ? w[1].Trim() : string.Empty;
            // Failures are logged instead of thrown so the session goes on. A method called
            // through reflection throws TargetInvocationException, so its inner exception is
            // logged in its place.
            try { Act(w[0], arg); }
            catch (Exception e) { Debug.LogException(e is System.Reflection.TargetInvocationException ? e.InnerException : e); }
            // Output is returned after a failure too, so the logged exception shows up among the
            // changes.
            return Output();
        }

        void Act(string action, string arg)
        {
            // Most actions change input or a control and then run at least one Frame, so that the
            // scripts react before Output looks. An unknown action runs no frame.
            switch (action)
            {
                case "wait": for (float t = 0; t < Num(arg); t += FrameTime) Frame(); break;
                case "click": Click(arg); break;
                // Calls every click handler on the object directly, with no raycast. An unknown
                // path gives null, and then no handler is called but the frame still runs.
                case "press": Handlers<IPointerClickHandler>(Gui(arg), h => h.OnPointerClick(new PointerEventData(EventSystem.current))); Frame(); break;
                case "enter": Handlers<IPointerEnterHandler>(Gui(arg), h => h.OnPointerEnter(new PointerEventData(EventSystem.current))); Frame(); break;
                case "drag": Drag(arg); break;
                // "choose Options/Quality 2" splits at the last space into the path and 2. A
                // fractional number is truncated by the int cast.
                case "choose": Gui(Before(arg)).GetComponent<Dropdown>().value = (int)Num(After(arg)); Frame(); break;
                case "slide": Gui(Before(arg)).GetComponent<Slider>().value = Num(After(arg)); Frame(); break;
                // Down and up fall on separate frames, so a script sees the key pressed in one
                // frame and released in the next.
                case "key": Key(arg, true); Frame(); Key(arg, false); Frame(); break;
                case "hold": Key(arg, true); Frame(); break;
                case "release": Key(arg, false); Frame(); break;
                // A value of 0 clears the axis instead of setting it to 0.
                case "axis": if (Num(After(arg)) == 0) Input.ClearAxis(Before(arg)); else Input.SetAxis(Before(arg), Num(After(arg))); Frame(); break;
                // Mouse button 1 is held only while the argument is "on"; any other word releases
                // it.
                case "aim": Input.SetMouseButton(1, arg == "on"); Frame(); break;
                default: log.Add("unknown action: " + action); break;
            }
        }

        /// <summary>Log lines since the last call, each visible text that changed, each window shown or hidden.</summary>
        public List<string> Output()
        {
            // Look runs first, so the text, window and marker changes since the last frame reach
            // the log before it is copied.
            Look();
            List<string> o = new List<string>(log);
            // Clearing after the copy means each log line is returned exactly once.
            log.Clear();
            // Characters and things at the scene's root, and bodies that physics moves or has moved.
            IEnumerable<Component> bodies = UnityEngine.Object.FindObjectsOfType<Welnerix.WelnerixEvent>().Where(e => e.transform.parent == null).Cast<Component>()
                .Concat(UnityEngine.Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic || shownPlaces.ContainsKey(b.transform)));
            foreach (Component e in bodies)
            {
                Vector3 was, now = e.transform.position;
                // Moves of 0.25 or less are neither reported nor recorded, so slow drift adds up.
                // At 0.1 per call, the third call (0.3 from the last report) reports it and resets
                // the baseline.
                if (!shownPlaces.TryGetValue(e.transform, out was) || (now - was).magnitude > 0.25f)
                {
                    if (booted) o.Add(e.name + " at " + now);
                    shownPlaces[e.transform] = now;
                }
            }
            booted = true;
            return o;
        }

        /// <summary>Notes each text, window and quest marker that changed since the last look, as the player sees them frame by frame.</summary>
        void Look()
        {
            // Notes go straight into log, so they come out between Debug lines in the order of the
            // frames.
            List<string> o = log;
            foreach (Welnerix.PointOfInterestMarker m in UnityEngine.Object.FindObjectsOfType<Welnerix.PointOfInterestMarker>())
            {
                // "nothing" when the marker's image is disabled or it has no target; any other
                // value is the target's name.
                string was, now = m.GetComponent<Image>().enabled && m.TargetMarker != null ? m.TargetMarker.name : "nothing";
                // A marker seen for the first time is always noted, since no earlier value exists.
                if (shownMarkers.TryGetValue(m, out was) && was == now) continue;
                o.Add("marker of " + (m.quest == null ? "no quest" : m.quest.dialog_name) + " on " + now);
                shownMarkers[m] = now;
            }
            // Roots destroyed since loading compare to null and are skipped.
            foreach (GameObject r in roots.Where(r => r != null))
            {
                foreach (Text t in r.GetComponentsInChildren<Text>(true))
                {
                    string was;
                    // Inactive texts are skipped and keep their stored value, so a text that
                    // changed while hidden is noted when it is shown again.
                    if (!t.isActiveAndEnabled || (shownTexts.TryGetValue(t, out was) && was == t.text)) continue;
                    // At first sighting was is null, so only a non-empty text is noted then. Every
                    // later change is noted, including a change to empty.
                    if (was != null || !string.IsNullOrEmpty(t.text)) o.Add(SceneLoader.Path(t.gameObject) + ": " + t.text);
                    shownTexts[t] = t.text;
                }
                Transform gui = r.transform.Find("WelnerixGUI");
                // With a WelnerixGUI child, each of its children and grandchildren counts as a
                // window (for example Inventory and Inventory/Slot1). Without it, the root itself
                // is the only window.
                IEnumerable<Transform> windows = gui == null ? new[] { r.transform } : gui.Cast<Transform>().SelectMany(c => new[] { c }.Concat(c.Cast<Transform>()));
                foreach (Transform window in windows)
                {
                    bool was, now = window.gameObject.activeInHierarchy;
                    // A window seen for the first time is only recorded; only a change in its
                    // active state is noted.
                    if (shownWindows.TryGetValue(window.gameObject, out was) && was != now)
                        o.Add((now ? "shown: " : "hidden: ") + SceneLoader.Path(window.gameObject));
                    shownWindows[window.gameObject] = now;
                }
            }
        }

        /// <summary>
        /// Looking after every frame catches a text that changes and changes back within one
        /// action, which one Look at the end would miss.
        /// </summary>
        public void Frame() { Engine.Frame(FrameTime); Look(); }

        void Click(string target)
        {
            string[] n = target.Split(' ');
            float x;
            Vector3 world;
            // Three words whose first one is a number are world coordinates. A three-word name
            // whose first word is not a number falls through to the name lookup.
            if (n.Length == 3 && float.TryParse(n[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                world = new Vector3(x, Num(n[1]), Num(n[2]));
            else
            {
                GameObject go = GameObject.Find(target);
                if (go == null) { log.Add("nothing named " + target + " is shown"); return; }
                Collider c = go.GetComponent<Collider>();
                // Aims at the collider's bounds centre when the object has a collider, else at its
                // transform position.
                world = c != null ? c.bounds.center : go.transform.position;
            }
            // When no camera is found, shown is null; the call below then throws, and Do logs the
            // exception.
            Camera shown = Camera.main ?? UnityEngine.Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);
            Vector3 screen = shown.WorldToScreenPoint(world);
            // A non-positive z means the point is behind the camera, where the screen position has
            // no meaning.
            if (screen.z <= 0) { log.Add(target + " is not in front of the camera"); return; }
            Input.SetMousePosition(screen);
            // Press and release fall on separate frames, like the key action.
            Input.SetMouseButton(0, true); Frame();
            Input.SetMouseButton(0, false); Frame();
        }

        void Drag(string arg)
        {
            // The argument reads "source -> target"; both are Gui paths. Without " -> " there is
            // no second part and indexing it throws, which Do logs.
            string[] p = arg.Split(new[] { " -> " }, StringSplitOptions.None);
            GameObject from = Gui(p[0]), to = Gui(p[1]);
            // One event object is shared by all four calls, and its pointerDrag names the source,
            // so drop handlers can find the DragInventory being dragged.
            PointerEventData e = new PointerEventData(EventSystem.current) { pointerDrag = from };
            // Begin, drag, drop, then end drag: the drop is handled before the end of the drag, as
            // the event system orders them.
            Handlers<IBeginDragHandler>(from, h => h.OnBeginDrag(e));
            Handlers<IDragHandler>(from, h => h.OnDrag(e));
            Handlers<IDropHandler>(to, h => h.OnDrop(e));
            Handlers<IEndDragHandler>(from, h => h.OnEndDrag(e));
            Frame();
        }

        /// <summary>
        /// Calls every component on go that implements T; a null go does nothing.
        /// </summary>
        static void Handlers<T>(GameObject go, Action<T> call)
        {
            if (go == null) return;
            foreach (T h in go.GetComponents<T>()) call(h);
        }

        /// <summary>A GUI object by its path: absolute, or below /Welnerix/WelnerixGUI; a part "name#n" is the n-th child of that name.</summary>
        GameObject Gui(string path)
        {
            // A relative path such as "Inventory/Slot#2" becomes
            // "/Welnerix/WelnerixGUI/Inventory/Slot#2".
            if (!path.StartsWith("/")) path = "/Welnerix/WelnerixGUI/" + path;
            string[] parts = path.Trim('/').Split('/');
            // The first part is matched against the root names only.
            GameObject root = roots.FirstOrDefault(r => r != null && r.name == parts[0]);
            Transform t = root == null ? null : root.transform;
            foreach (string part in parts.Skip(1))
            {
                string[] nth = part.Split('#');
                // "Slot#2" picks the second direct child named Slot (counting from 1); a plain
                // name picks the first. A missing child gives null, and null carries through the
                // remaining parts.
                t = t == null ? null : t.Cast<Transform>().Where(c => c.name == nth[0]).ElementAtOrDefault(nth.Length > 1 ? int.Parse(nth[1]) - 1 : 0);
            }
            if (t == null) log.Add("no " + path);
            return t == null ? null : t.gameObject;
        }

        static void Key(string name, bool down)
        {
            // Fire1 and Mouse0 both mean the left mouse button. Other names must be exact KeyCode
            // names, and an unknown name throws, which Do logs.
            if (name == "Fire1" || name == "Mouse0") Input.SetMouseButton(0, down);
            else Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), name), down);
        }

        /// <summary>
        /// Splits at the last space, so a path may contain spaces: "Options/Music Volume 0.5" gives
        /// "Options/Music Volume". A string with no space makes Substring throw.
        /// </summary>
        static string Before(string s) { return s.Substring(0, s.LastIndexOf(' ')); }
        /// <summary>
        /// With no space, LastIndexOf gives -1 and the whole string is returned.
        /// </summary>
        static string After(string s) { return s.Substring(s.LastIndexOf(' ') + 1); }
        /// <summary>
        /// Invariant culture, so "0.5" reads the same whatever the machine's locale.
        /// </summary>
        static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    }
}
