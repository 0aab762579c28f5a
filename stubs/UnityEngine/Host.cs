// Stands in for the Unity player itself: the one world of objects, the frame loop, scenes and assets; the host (example/, tests/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>();
        internal static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly List<string> additive = new List<string>();
        static readonly HashSet<KeyValuePair<Collider, Collider>> contacts = new HashSet<KeyValuePair<Collider, Collider>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        static int pendingLevel = -1;
        static long yields;
        static bool inFrame;
        internal static int deferAwake;
        internal static bool quitRequested;

        /// <summary>Every Debug line so far.</summary>
        public static readonly List<string> Logs = new List<string>();
        /// <summary>The GUI labels and button texts drawn in the last frame.</summary>
        public static readonly List<string> GuiText = new List<string>();
        /// <summary>Where the host clicks with the GUI in the next frame (GUI space, top left origin).</summary>
        public static Vector2? GuiClick;
        /// <summary>Set once Application.Quit has taken effect.</summary>
        public static bool Stopped { get; private set; }
        public static float TimeStep = 1f / 60f;
        public static bool PrintLogs = true;

        public static IEnumerable<string> SceneNames { get { return scenes.Select(s => s.Key); } }
        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed).ToList(); } }

        public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        /// <summary>A GameObject that stays out of the world, as a prefab asset does.</summary>
        public static GameObject Prefab(string name) { return new GameObject(name, false); }

        /// <summary>An asset that bundles and Resources can serve by name.</summary>
        public static void RegisterAsset(Object asset)
        {
            List<Object> list;
            if (!assets.TryGetValue(asset.name, out list)) assets[asset.name] = list = new List<Object>();
            list.Add(asset);
        }
        internal static Object FindAsset(string name, Type type)
        {
            List<Object> list;
            if (name == null || !assets.TryGetValue(name, out list)) return null;
            return list.FirstOrDefault(a => type.IsInstanceOfType(a));
        }

        /// <summary>A shader; Shader.Find finds it only when registered.</summary>
        public static Shader MakeShader(string name, bool register)
        {
            Shader s = new Shader { name = name };
            if (register) shaders[name] = s;
            return s;
        }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        /// <summary>Input for the next frame only.</summary>
        public static void SetInput(bool mouseDown, params KeyCode[] keys)
        {
            Input.mouse = Input.mouseDown = mouseDown;
            Input.keys.Clear();
            foreach (KeyCode k in keys) Input.keys.Add(k);
        }
        public static void SetMousePosition(Vector3 position) { Input.position = position; }

        /// <summary>Builds objects as a scene file would: every Awake runs after the builder has set all values.</summary>
        public static void Build(Action build)
        {
            deferAwake++;
            try { build(); }
            finally { deferAwake--; }
            foreach (GameObject g in objects.ToList()) if (g.transform.parent == null) Wake(g);
        }

        /// <summary>Empties the world and every engine setting, for the next test.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToList()) foreach (Component c in g.components.ToList()) Call(c, "OnApplicationQuit", null, false);
            foreach (GameObject g in objects.ToList()) if (g.transform.parent == null) DestroyNow(g);
            objects.Clear(); coroutines.Clear(); destroys.Clear(); scenes.Clear(); assets.Clear(); shaders.Clear();
            additive.Clear(); contacts.Clear(); Logs.Clear(); GuiText.Clear();
            pendingLevel = -1; quitRequested = false; Stopped = false; GuiClick = null; TimeStep = 1f / 60f;
            Time.Reset(); Screen.width = 800; Screen.height = 480; SetInput(false); Input.position = Vector3.zero;
            Application.Reset(); Caching.CleanCache();
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames && !Stopped; i++) Step();
        }

        public static void Step()
        {
            if (Stopped) return;
            inFrame = true;
            // Each frame advances time by the fixed TimeStep, 1/60 s unless the host changes it,
            // however long the frame really took; Unity measures real time.
            Time.Advance(TimeStep);
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!Runs(mb) || mb.started || !mb.awakened) continue;
                mb.started = true;
                IEnumerator r = Call(mb, "Start", null, false) as IEnumerator;
                if (r != null) StartCoroutine(mb, r);
            }
            foreach (MonoBehaviour mb in Behaviours()) if (Runs(mb) && mb.started) Call(mb, "Update", null, false);
            // in the order they yielded
            foreach (Coroutine co in coroutines.OrderBy(c => c.seq).ToList())
            {
                if (co.done || co.endOfFrame || (co.wait != null && !co.wait.done)) continue;
                if (!Alive(co.owner)) { co.done = true; continue; }
                if (Time.frameCount >= co.frame && Time.timeD + 1e-6 >= co.time) Advance(co);
            }
            foreach (MonoBehaviour mb in Behaviours()) if (Runs(mb) && mb.started) Call(mb, "LateUpdate", null, false);
            // Overlaps are checked once per frame after LateUpdate, and FixedUpdate is never
            // called; Unity runs physics and FixedUpdate in fixed steps before Update.
            Physics();
            GuiText.Clear();
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!Runs(mb) || !mb.started) continue;
                GUI.BeginCall();
                // OnGUI runs once per behaviour per frame here; Unity calls it once for each GUI
                // event, with at least a layout and a repaint pass every frame.
                Call(mb, "OnGUI", null, false);
            }
            GuiClick = null;
            foreach (Coroutine co in coroutines.OrderBy(c => c.seq).ToList())
            {
                if (co.done || !co.endOfFrame) continue;
                if (!Alive(co.owner)) { co.done = true; continue; }
                co.endOfFrame = false;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var d in destroys.ToList())
            {
                if (d.Value > Time.timeD + 1e-6) continue;
                destroys.Remove(d);
                DestroyNow(d.Key);
            }
            if (pendingLevel >= 0) { int level = pendingLevel; pendingLevel = -1; LoadLevelNow(level); }
            foreach (string scene in additive.ToList()) { additive.Remove(scene); Build(scenes[SceneIndex(scene)].Value); }
            SetInput(false);
            inFrame = false;
            if (quitRequested)
            {
                foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnApplicationQuit", null, false);
                Stopped = true;
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject g in objects.ToList())
                foreach (Component c in g.components.ToList())
                    if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            return list;
        }

        static bool Alive(MonoBehaviour mb) { return !mb.destroyed && !mb.gameObject.destroyed && mb.gameObject.inWorld && mb.gameObject.activeInHierarchy; }
        static bool Runs(MonoBehaviour mb) { return Alive(mb) && mb.enabled; }

        static void Physics()
        {
            List<Collider> cols = new List<Collider>();
            foreach (GameObject g in objects.ToList())
                if (!g.destroyed && g.activeInHierarchy) cols.AddRange(g.components.OfType<Collider>().Where(c => !c.destroyed));
            HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    if (cols[i].gameObject == cols[j].gameObject || !cols[i].Overlaps(cols[j])) continue;
                    var pair = new KeyValuePair<Collider, Collider>(cols[i], cols[j]);
                    now.Add(pair);
                    if (contacts.Contains(pair)) continue;
                    // Only OnCollisionEnter is sent, once per newly overlapping pair and to both
                    // objects; no rigidbody is needed, and OnCollisionStay and OnCollisionExit are
                    // never sent, unlike Unity.
                    Send(cols[i].gameObject, "OnCollisionEnter", new Collision(cols[j]), true);
                    Send(cols[j].gameObject, "OnCollisionEnter", new Collision(cols[i]), true);
                }
            contacts.Clear();
            contacts.UnionWith(now);
        }

        // ---- messages
        static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            methods[key] = m;
            return m;
        }

        internal static object Call(Component c, string name, object arg, bool hasArg)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 1 ? new object[] { hasArg ? arg : null } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("Exception in " + c.GetType().Name + "." + name + ": " + e.InnerException);
                return null;
            }
        }

        internal static void Send(GameObject go, string name, object arg, bool hasArg)
        {
            foreach (Component c in go.components.ToList())
                if (!c.destroyed && c is MonoBehaviour) Call(c, name, arg, hasArg);
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.awakened || mb.destroyed) return;
            mb.awakened = true;
            Call(mb, "Awake", null, false);
        }

        internal static void Wake(GameObject root)
        {
            if (deferAwake > 0 || !root.inWorld) return;
            foreach (GameObject g in root.Tree())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToList())
                    if (c is MonoBehaviour) Awake((MonoBehaviour)c);
            }
        }

        internal static void SetInWorld(GameObject root, bool world)
        {
            if (root.inWorld == world) return;
            foreach (GameObject g in root.Tree())
            {
                g.inWorld = world;
                if (world) { if (!objects.Contains(g)) objects.Add(g); }
                else objects.Remove(g);
            }
            if (world) Wake(root);
        }

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner, routine = routine };
            Advance(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines) if (co.owner == (object)owner) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception in coroutine of " + co.owner.GetType().Name + ": " + e);
                co.done = true;
                return;
            }
            object y = co.routine.Current;
            co.seq = ++yields;
            co.frame = Time.frameCount + 1;
            co.time = 0;
            // Only a Coroutine, WaitForSeconds or WaitForEndOfFrame is waited on; any other
            // yielded value, a WWW or an AsyncOperation included, resumes the next frame, where
            // Unity would wait until it is done.
            co.wait = y as Coroutine;
            if (y is WaitForSeconds) co.time = Time.timeD + ((WaitForSeconds)y).seconds;
            else if (y is WaitForEndOfFrame) co.endOfFrame = true;
        }

        // ---- destroy and clone
        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroys.Add(new KeyValuePair<Object, double>(obj, Time.timeD + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> tree = go.Tree();
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToList())
                        if (c is MonoBehaviour && ((MonoBehaviour)c).awakened) Call(c, "OnDestroy", null, false);
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                    objects.Remove(g);
                }
                if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is MonoBehaviour && ((MonoBehaviour)comp).awakened) Call(comp, "OnDestroy", null, false);
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        /// <summary>As Unity's serializer does: public strings, lists and arrays of a script start empty, not null.</summary>
        internal static void InitSerialized(Component c)
        {
            // Only public fields are filled; Unity also serializes private fields marked
            // SerializeField, which stay null here.
            for (Type t = c.GetType(); t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(c, string.Empty);
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> copies = new List<Component>();
            GameObject root = CloneTree(original, null, map, copies);
            root.name = original.name + "(Clone)";
            root.transform.position = position;
            root.transform.rotation = rotation;
            foreach (Component c in copies)
                for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != null; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(c);
                        Object o = v as Object;
                        // Only fields holding an Object or an Object array are pointed at the
                        // copies; a List field still refers to the originals, whereas Unity's
                        // Instantiate remaps lists as well.
                        if (o != null && map.ContainsKey(o)) f.SetValue(c, map[o]);
                        Object[] arr = v as Object[];
                        if (arr != null && arr.Any(x => !ReferenceEquals(x, null) && map.ContainsKey(x)))
                        {
                            Array copy = (Array)arr.Clone();
                            for (int i = 0; i < arr.Length; i++)
                                if (!ReferenceEquals(arr[i], null) && map.ContainsKey(arr[i])) copy.SetValue(map[arr[i]], i);
                            f.SetValue(c, copy);
                        }
                    }
            Wake(root);
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> copies)
        {
            GameObject g = new GameObject(src.name, true);
            map[src] = g;
            map[src.transform] = g.transform;
            g.SetActiveSilently(src.activeSelf);
            g.transform.localPosition = src.transform.localPosition;
            g.transform.rotation = src.transform.rotation;
            if (parent != null) { g.transform._parent = parent; parent.children.Add(g.transform); }
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)c.ShallowCopy();
                copy.go = g;
                MonoBehaviour mb = copy as MonoBehaviour;
                if (mb != null) { mb.awakened = false; mb.started = false; }
                g.components.Add(copy);
                map[c] = copy;
                copies.Add(copy);
            }
            foreach (Transform t in src.transform.children.ToList()) CloneTree(t.gameObject, g.transform, map, copies);
            return g;
        }

        // ---- scenes
        internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.Key == name); }

        internal static void LoadLevel(int index)
        {
            if (index < 0 || index >= scenes.Count) { Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings."); return; }
            if (inFrame) pendingLevel = index;
            else LoadLevelNow(index);
        }

        static void LoadLevelNow(int index)
        {
            foreach (GameObject g in objects.ToList()) if (!g.destroyed && g.transform.parent == null) DestroyNow(g);
            Application.loadedLevel = index;
            Build(scenes[index].Value);
        }

        internal static void LoadLevelAdditive(string name)
        {
            if (SceneIndex(name) < 0) { Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings."); return; }
            additive.Add(name);
        }

        internal static void Print(string line)
        {
            Logs.Add(line);
            if (PrintLogs) Console.WriteLine(line);
        }
    }
}
