// Loads a scene written as plain text (the host's stand-in for the engine's scene and asset files).
//
//   Name [Type, Type]          a GameObject with those components; indentation makes children
//     .tag = Player            a GameObject property: tag, layer, active, position, rotation, scale
//     .Type.member = value     a component's field or property
//     .Type.member += value    appends to a list
//   prefab Name [Type, Type]   a prefab: an object kept outside the scene, for the scripts to copy
//   asset Name Type            an asset (ScriptableObject, Sprite, AudioClip, TextAsset), put under
//     .member = value          Resources path Name; naming an asset again goes on with it
//   @/Path                     goes on with an object made above: its members, and more children
//
// Values: "text" (\n \" \\ escapes), numbers, true / false, null, enum names, (x, y[, z]) vectors,
// @/absolute/path or @Name for a scene object (or its component of the member's type), $Name for an
// asset, [a, b] lists, and Type{member = value, ...} for a plain [Serializable] object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace WelnerixHost
{
    /// <summary>
    /// Reads the scene text in one pass. Objects, components and assets are made at once, while
    /// member assignments and listeners are queued in deferred and run after everything exists, so
    /// a line can refer to an object declared later.
    /// </summary>
    public static class SceneLoader
    {
        /// <summary>
        /// Assets by name. Each one is also put in Resources.Assets under that name.
        /// </summary>
        public static readonly Dictionary<string, UnityEngine.Object> Assets = new Dictionary<string, UnityEngine.Object>();
        /// <summary>Every object the scene made, by absolute path ("/A/B") and by name (the first of that name).</summary>
        public static readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();
        /// <summary>
        /// Queued assignments and listeners in scene order. They run after every component has gone
        /// through Engine.Deserialized.
        /// </summary>
        static readonly List<Action> deferred = new List<Action>();
        /// <summary>
        /// Roots given ".active = false". Every root is built inactive; these ones are left out of
        /// the final activation.
        /// </summary>
        static readonly List<GameObject> inactiveRoots = new List<GameObject>();

        /// <summary>Builds every object of the scene inactive, sets their members, then activates the roots in order, as a scene load does.</summary>
        public static List<GameObject> Load(string text)
        {
            // The state is static, so it is cleared and a second Load starts empty.
            Assets.Clear(); Objects.Clear(); deferred.Clear(); inactiveRoots.Clear();
            List<GameObject> roots = new List<GameObject>(), prefabs = new List<GameObject>();
            // Pairs of indent and object. The top entry is the parent of the next more deeply
            // indented object line.
            Stack<KeyValuePair<int, GameObject>> parents = new Stack<KeyValuePair<int, GameObject>>();
            // The object that "." lines apply to: the last object made, the last asset named, or
            // the last @ target.
            object current = null;
            int n = 0;
            foreach (string raw in text.Split('\n'))
            {
                n++;
                string line = raw.TrimEnd('\r');
                string body = line.Trim();
                if (body.Length == 0 || body.StartsWith("#")) continue;
                // Counts leading whitespace characters, so a tab and a space each count as one.
                int indent = line.Length - line.TrimStart().Length;
                try
                {
                    // Member lines ignore indentation and apply to current.
                    if (body.StartsWith(".")) { Assign(current, body.Substring(1)); continue; }
                    if (body.StartsWith("asset "))
                    {
                        string[] p = body.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                        // Naming an existing asset only makes it current again; its type word is
                        // not read.
                        if (Assets.ContainsKey(p[1])) { current = Assets[p[1]]; continue; }
                        UnityEngine.Object a = Create(FindType(p[2]));
                        a.name = p[1];
                        Assets[p[1]] = a;
                        Resources.Assets[p[1]] = a;
                        current = a;
                        continue;
                    }
                    while (parents.Count > 0 && parents.Peek().Key >= indent) parents.Pop();
                    if (body.StartsWith("@"))
                    {
                        // Accepts either key of Objects, a full path or a first-seen name; an
                        // unknown one throws and is wrapped with its line. The object is pushed at
                        // this line's indent, so more deeply indented lines become its children.
                        current = Objects[body.Substring(1)];
                        parents.Push(new KeyValuePair<int, GameObject>(indent, (GameObject)current));
                        continue;
                    }
                    bool prefab = body.StartsWith("prefab ");
                    if (prefab) body = body.Substring(7);
                    int br = body.IndexOf('[');
                    string name = (br < 0 ? body : body.Substring(0, br)).Trim();
                    // Every object gets a RectTransform, so UI components can be added to any of
                    // them.
                    GameObject go = new GameObject(name, typeof(RectTransform));
                    // Only an object at root level is kept as a prefab. "prefab" on an indented
                    // line just makes a child.
                    if (parents.Count == 0) { go.SetActive(false); (prefab ? prefabs : roots).Add(go); }
                    else go.transform.SetParent(parents.Peek().Value.transform, false);
                    // A later object with the same path replaces the earlier one in Objects.
                    string path = (parents.Count == 0 ? "" : Path(parents.Peek().Value)) + "/" + name;
                    Objects[path] = go;
                    // The short name keeps the first object of that name.
                    if (!Objects.ContainsKey(name)) Objects[name] = go;
                    parents.Push(new KeyValuePair<int, GameObject>(indent, go));
                    if (br >= 0)
                        foreach (string t in body.Substring(br + 1).TrimEnd(']').Split(','))
                            if (t.Trim().Length > 0) go.AddComponent(FindType(t.Trim()));
                    current = go;
                }
                catch (Exception e) { throw new FormatException("scene line " + n + ": " + body + ": " + e.Message, e); }
            }
            // Assets, then the components of roots and prefabs (inactive ones included) go through
            // Engine.Deserialized before any queued member is set.
            foreach (UnityEngine.Object a in Assets.Values) Engine.Deserialized(a);
            foreach (GameObject r in roots.Concat(prefabs)) foreach (Component c in r.GetComponentsInChildren<Component>(true)) Engine.Deserialized(c);
            foreach (Action a in deferred) a();
            // Prefabs are handed to Engine.MakePrefab, then activated unless they were marked
            // inactive, all before the scene roots.
            foreach (GameObject p in prefabs) { Engine.MakePrefab(p); p.SetActive(!inactiveRoots.Contains(p)); }
            // The roots are activated together, in file order, once every member is set.
            Engine.Activate(roots.Where(r => !inactiveRoots.Contains(r)));
            return roots;
        }

        /// <summary>
        /// Builds the path from the root down, for example "/Welnerix/WelnerixGUI/Inventory".
        /// </summary>
        public static string Path(GameObject go) { return (go.transform.parent == null ? "" : Path(go.transform.parent.gameObject)) + "/" + go.name; }

        /// <summary>
        /// ScriptableObjects must come from CreateInstance. Other types are built through a
        /// constructor that may be non-public.
        /// </summary>
        static UnityEngine.Object Create(Type t)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t);
            return (UnityEngine.Object)Activator.CreateInstance(t, true);
        }

        static void Assign(object target, string statement)
        {
            // A "+=" anywhere in the statement makes it an append.
            bool append = statement.Contains("+=");
            // Splits only at the first operator, so an '=' inside the value is kept.
            string[] p = statement.Split(new[] { append ? "+=" : "=" }, 2, StringSplitOptions.None);
            string path = p[0].Trim();
            string value = p[1].Trim();
            GameObject go = target as GameObject;
            // On an object, a name without a dot is one of its own properties, not a component
            // member.
            if (go != null && !path.Contains("."))
            {
                if (path == "active")
                {
                    // A root's activity is only recorded, since roots stay inactive until the end
                    // of Load; a child is set at once.
                    if (go.transform.parent == null) { if (value == "false") inactiveRoots.Add(go); }
                    else go.SetActive(value == "true");
                    return;
                }
                if (path == "tag") { go.tag = value; return; }
                if (path == "layer") { go.layer = int.Parse(value); return; }
                // Position is in world space; rotation takes Euler angles in degrees such as (0,
                // 90, 0).
                if (path == "position") { go.transform.position = (Vector3)Parse(value, typeof(Vector3)); return; }
                if (path == "rotation") { go.transform.rotation = Quaternion.Euler((Vector3)Parse(value, typeof(Vector3))); return; }
                if (path == "scale") { go.transform.localScale = (Vector3)Parse(value, typeof(Vector3)); return; }
            }
            object owner = target;
            string member = path;
            // On an object, "Rigidbody.mass" means the member mass of its Rigidbody. On an asset,
            // the whole path is the member name.
            if (go != null)
            {
                int dot = path.IndexOf('.');
                Type t = FindType(path.Substring(0, dot));
                owner = go.GetComponent(t);
                if (owner == null) throw new FormatException("no " + t.Name + " on " + go.name);
                member = path.Substring(dot + 1);
            }
            Set(owner, member, value, append);
        }

        static void Set(object owner, string member, string value, bool append)
        {
            // Fields of any visibility are found, but only public properties; a field takes
            // precedence over a property.
            FieldInfo f = owner.GetType().GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            PropertyInfo pr = f == null ? owner.GetType().GetProperty(member, BindingFlags.Instance | BindingFlags.Public) : null;
            if (f == null && pr == null) throw new FormatException(owner.GetType().Name + " has no member " + member);
            Type type = f != null ? f.FieldType : pr.PropertyType;
            // The accessors hold owner, so a queued action writes to the same object later.
            Func<object> get = () => f != null ? f.GetValue(owner) : pr.GetValue(owner);
            Action<object> set = v => { if (f != null) f.SetValue(owner, v); else pr.SetValue(owner, v); };
            // Appending to a UnityEvent adds a listener. It is queued because its target object
            // may not exist yet.
            if (append && typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type))
            {
                deferred.Add(() => Listen((UnityEngine.Events.UnityEventBase)get(), value));
                return;
            }
            if (append)
            {
                // The item type is the array element type or the first generic argument, for
                // example Quest for List<Quest>.
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                Later(value, item, v =>
                {
                    // An array grows by copying: one of length 2 becomes length 3 with v at index
                    // 2. A null array starts empty, and a null list is created first.
                    if (type.IsArray) { Array old = (Array)get() ?? Array.CreateInstance(item, 0); Array a = Array.CreateInstance(item, old.Length + 1); old.CopyTo(a, 0); a.SetValue(v, old.Length); set(a); }
                    else { if (get() == null) set(Activator.CreateInstance(type)); ((IList)get()).Add(v); }
                });
            }
            else Later(value, type, set);
        }

        /// <summary>A listener set up in the editor: "@/Path Type.Method(argument)" calls that component's method.</summary>
        static void Listen(UnityEngine.Events.UnityEventBase e, string value)
        {
            // In "@/A/B Door.Open(1)", sp ends the path, dot ends the type name and par starts the
            // argument.
            int sp = value.IndexOf(' '), dot = value.IndexOf('.', sp), par = value.IndexOf('(', dot);
            Component target = (Component)Reference(value.Substring(1, sp - 1), FindType(value.Substring(sp + 1, dot - sp - 1)));
            string arg = value.Substring(par + 1, value.LastIndexOf(')') - par - 1).Trim();
            // Takes the first public method with that name and one parameter when there is an
            // argument, or none when there is not. The argument is parsed as that parameter's
            // type.
            MethodInfo m = target.GetType().GetMethods().First(x => x.Name == value.Substring(dot + 1, par - dot - 1) && x.GetParameters().Length == (arg.Length > 0 ? 1 : 0));
            object[] args = arg.Length > 0 ? new[] { Parse(arg, m.GetParameters()[0].ParameterType) } : null;
            // m, target and args are fixed here, so each call made through the listener invokes
            // the same method with the same argument.
            e.AddPersistentListener(() => m.Invoke(target, args));
        }

        /// <summary>References wait until every object exists; other values are read at once and wait with them, so that lines apply in order.</summary>
        static void Later(string value, Type type, Action<object> set)
        {
            // Values without '@' are parsed here, inside Load's try, so their errors carry the
            // scene line. Reference values are parsed only when the queue runs, and their errors
            // carry no line.
            if (value.Contains("@")) deferred.Add(() => set(Parse(value, type)));
            else { object v = Parse(value, type); deferred.Add(() => set(v)); }
        }

        /// <summary>
        /// Reads one value starting at the first character; any text after it is not read.
        /// </summary>
        static object Parse(string text, Type type)
        {
            int i = 0;
            return Value(text, ref i, type);
        }

        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object Value(string s, ref int i, Type type)
        {
            Skip(s, ref i);
            // The first character after whitespace chooses the form: string, list, vector, or
            // word.
            char c = s[i];
            if (c == '"')
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                for (i++; s[i] != '"'; i++)
                {
                    // \n becomes a newline; any other escaped character is taken as it is, so \"
                    // and \\ give a quote and a backslash.
                    if (s[i] == '\\') { i++; b.Append(s[i] == 'n' ? '\n' : s[i]); }
                    else b.Append(s[i]);
                }
                i++;
                return b.ToString();
            }
            if (c == '[')
            {
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                List<object> items = new List<object>();
                i++;
                // Items are separated by commas, and a comma before ']' is accepted, so "[a, b,]"
                // holds two items.
                for (Skip(s, ref i); s[i] != ']'; Skip(s, ref i)) { items.Add(Value(s, ref i, item)); Skip(s, ref i); if (s[i] == ',') i++; }
                i++;
                if (type.IsArray) { Array a = Array.CreateInstance(item, items.Count); for (int k = 0; k < items.Count; k++) a.SetValue(items[k], k); return a; }
                IList l = (IList)Activator.CreateInstance(type);
                foreach (object o in items) l.Add(o);
                return l;
            }
            if (c == '(')
            {
                // Reads up to the first ')'. Two numbers make a Vector2 when that is the expected
                // type. A Color gets alpha 1 unless a fourth number is given. Anything else
                // becomes a Vector3: "(1, 2)" gives (1, 2, 0).
                int end = s.IndexOf(')', i);
                float[] n = s.Substring(i + 1, end - i - 1).Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                i = end + 1;
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
                return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
            }
            int start = i;
            while (i < s.Length && !",]}".Contains(s[i]) && s[i] != '{') i++;
            string word = s.Substring(start, i - start).Trim();
            if (i < s.Length && s[i] == '{')
            {
                // "Type{...}" names the type; a bare "{...}" uses the expected type.
                Type t = word.Length > 0 ? FindType(word) : type;
                object o = Activator.CreateInstance(t, true);
                i++;
                for (Skip(s, ref i); s[i] != '}'; Skip(s, ref i))
                {
                    // Each entry reads "member = value"; only public fields can be set this way.
                    int eq = s.IndexOf('=', i);
                    string member = s.Substring(i, eq - i).Trim();
                    i = eq + 1;
                    FieldInfo f = t.GetField(member);
                    if (f == null) throw new FormatException(t.Name + " has no field " + member);
                    f.SetValue(o, Value(s, ref i, f.FieldType));
                    Skip(s, ref i);
                    if (s[i] == ',') i++;
                }
                i++;
                return o;
            }
            if (word == "null") return null;
            if (word.StartsWith("@")) return Reference(word.Substring(1), type);
            // An unknown asset name throws from the dictionary lookup.
            if (word.StartsWith("$")) return Assets[word.Substring(1)];
            if (type == typeof(string)) return word;
            // Only the exact word "true" gives true; any other word gives false.
            if (type == typeof(bool)) return word == "true";
            if (type.IsEnum) return Enum.Parse(type, word);
            if (type == typeof(LayerMask)) return (LayerMask)int.Parse(word);
            // Any other word is read as a number and converted to the member's type. "3" gives 3
            // for an int, and "2.5" for an int rounds to the even 2.
            return Convert.ChangeType(double.Parse(word, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// path is a key of Objects, either a full path or a first-seen name.
        /// </summary>
        static object Reference(string path, Type type)
        {
            GameObject go;
            if (!Objects.TryGetValue(path, out go)) throw new FormatException("no object " + path);
            // A GameObject or object member gets the object itself; any other type gets that
            // component of the object, and a missing component throws.
            if (type == typeof(GameObject) || type == typeof(object)) return go;
            Component c = go.GetComponent(type);
            if (c == null) throw new FormatException("no " + type.Name + " on " + path);
            return c;
        }

        static Type FindType(string name)
        {
            // Searches the engine's assembly, then the Welnerix scripts' assembly, then this one,
            // and returns the first type matching the simple name or "Outer.Inner".
            foreach (Assembly a in new[] { typeof(GameObject).Assembly, typeof(Welnerix.WelnerixCommon).Assembly, typeof(SceneLoader).Assembly })
                foreach (Type t in a.GetTypes())
                    if (t.Name == name || (t.DeclaringType != null && t.DeclaringType.Name + "." + t.Name == name)) return t;
            throw new FormatException("unknown type " + name);
        }
    }
}
