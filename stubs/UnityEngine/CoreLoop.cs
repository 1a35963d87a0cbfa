// Stand-in for the Unity engine's player loop (frames, Time, coroutines, Invoke, destruction), Application
// and Debug: Unity is not available here. `Engine` is the stand-in's own entry, used by the host (the
// example and the tests) to run frames, register scene builders and clear the world. Time advances by a
// fixed frame time, so runs repeat exactly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        public static float frameTime = 0.02f;
        public static event Action EarlyUpdate;
        // The host's part of each physics step, after the bodies moved (contacts it resolves, as the physics engine would).
        public static event Action PhysicsStep;
        public static readonly List<string> errors = new List<string>();
        internal static event Action OnReset;
        internal static List<GameObject> gameObjects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        static List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        internal static bool quit;

        internal class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

        public static void RegisterScene(string name, Action<Scene> builder) { SceneManager.builders[name] = builder; }

        public static void Run(int frames) { for (int i = 0; i < frames && !quit; i++) Step(); }
        public static bool RunUntil(Func<bool> cond, int maxFrames = 10000) {
            for (int i = 0; i < maxFrames && !quit; i++) { if (cond()) return true; Step(); }
            return cond();
        }

        public static void Reset() {
            foreach (GameObject g in gameObjects.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
            gameObjects.Clear(); components.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear(); errors.Clear();
            SceneManager.Reset();
            SceneManager.builders.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            quit = false;
            OnReset?.Invoke();
        }

        public static void Step() {
            Time.BeginFrame(frameTime);
            Input.BeginFrame();
            EarlyUpdate?.Invoke();
            SceneManager.Tick();
            foreach (Component c in Live()) if (!c.started && c.awoken && c is MonoBehaviour) { c.started = true; Send(c, "Start"); }
            // Every frame here lasts exactly frameTime, where Unity's frames vary, so fixed steps
            // fall regularly: with frameTime and fixedDeltaTime both 0.02, each frame runs one
            // FixedUpdate; at timeScale 0.5, time gains 0.01 a frame and a step runs every second
            // frame. The 1e-4 slack keeps float error from skipping a step.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-4f) {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                ForStarted("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                PhysicsStep?.Invoke();
                Time.inFixedStep = false;
            }
            foreach (Component c in Live()) c.OnEngineFrame();
            ForStarted("Update");
            foreach (Invocation inv in invokes.Where(i => Time.time >= i.at).ToList()) {
                if (inv.repeat > 0) inv.at += inv.repeat; else invokes.Remove(inv);
                if (inv.owner) Send(inv.owner, inv.method);
            }
            RunCoroutines(false);
            ForStarted("LateUpdate");
            foreach (Camera cam in Live().OfType<Camera>().ToList()) cam.Render();
            RunCoroutines(true);
            foreach (var d in toDestroy.Where(d => d.Value <= Time.time).ToList()) { toDestroy.Remove(d); DestroyNow(d.Key); }
        }

        static List<Component> Live() { return components.Where(c => !c.destroyed && c.EngineEnabled && c.go.activeInHierarchy).ToList(); }
        static void ForStarted(string message) { foreach (Component c in Live()) if (c.started) Send(c, message); }

        // Messages: a script's method of that name, private too, with no parameter or with the ones given.
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool Send(Component c, string message, params object[] args) {
            if (c.destroyed || !(c is MonoBehaviour)) return false;
            MethodInfo m;
            if (!methods.TryGetValue((c.GetType(), message), out m)) {
                for (Type t = c.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == message && x.GetParameters().Length <= Math.Max(1, args.Length)).OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                methods[(c.GetType(), message)] = m;
            }
            if (m == null) return false;
            try {
                object result = m.Invoke(c, m.GetParameters().Length == 0 ? null : m.GetParameters().Length > 1 ? args : new[] { args.Length > 0 ? args[0] : null });
                // Any message whose method returns an IEnumerator is started as a coroutine here;
                // Unity does this only for Start and some event messages, not for Update and its
                // like.
                if (result is IEnumerator routine) ((MonoBehaviour)c).StartCoroutine(routine);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Wake(Component c) {
            if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            if (c.EngineEnabled && !c.destroyed) { Send(c, "OnEnable"); c.OnEngineEnable(true); }
        }

        static IEnumerable<GameObject> ActiveTree(GameObject g) {
            yield return g;
            foreach (Transform t in g.transform.children.ToList())
                if (t.go.activeSelf) foreach (GameObject d in ActiveTree(t.go)) yield return d;
        }

        internal static void ActivationChanged(GameObject g, bool active) {
            foreach (GameObject d in ActiveTree(g).ToList())
                foreach (Component c in d.components.ToList()) {
                    if (active) Wake(c);
                    else if (c.awoken) { if (c.EngineEnabled) { Send(c, "OnDisable"); c.OnEngineEnable(false); } if (c is MonoBehaviour mb) StopCoroutines(mb); }
                }
        }

        internal static void ScheduleDestroy(Object obj, float t) { toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

        internal static void DestroyNow(Object obj) {
            if (!obj) return;
            if (obj is GameObject g) {
                List<GameObject> all = new List<GameObject>();
                void Gather(GameObject x) { all.Add(x); foreach (Transform t in x.transform.children) Gather(t.go); }
                Gather(g);
                if (g.activeInHierarchy) ActivationChanged(g, false);
                foreach (GameObject x in all) foreach (Component c in x.components.ToList()) if (c.awoken) Send(c, "OnDestroy");
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
                foreach (GameObject x in all) {
                    foreach (Component c in x.components) { c.destroyed = true; components.Remove(c); }
                    x.destroyed = true;
                    gameObjects.Remove(x);
                }
            } else if (obj is Component c) {
                if (c is Transform) { DestroyNow(c.go); return; }
                if (c.awoken && c.go.activeInHierarchy && c.EngineEnabled) { Send(c, "OnDisable"); c.OnEngineEnable(false); }
                if (c.awoken) Send(c, "OnDestroy");
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                c.go.components.Remove(c);
                components.Remove(c);
                c.destroyed = true;
            } else obj.destroyed = true;
            invokes.RemoveAll(i => !i.owner);
        }

        // Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour owner) { foreach (Coroutine c in coroutines) if (c.owner == owner) c.done = true; }
        static void RunCoroutines(bool endOfFrame) {
            foreach (Coroutine co in coroutines.ToList()) if (!co.done && co.Ready(endOfFrame)) co.Advance();
            coroutines.RemoveAll(c => c.done);
        }

        // Instantiate: a deep copy of the hierarchy, serialized fields copied and references inside the copy
        // pointed at the copies.
        internal static Object Clone(Object original, Transform parent, Vector3? position = null, Quaternion? rotation = null) {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            if (source == null) {
                Object copy = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject root = CloneTree(source, map, parent == null ? SceneManager.creationScene : parent.root.go.sceneHandle);
            foreach (var pair in map.ToList()) if (pair.Key is Component c) CopyFields(c, pair.Value, map, c.GetType().Assembly == typeof(Engine).Assembly);
            root.name = source.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
            if (source.activeSelf) root.SetActive(true);
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject g, Dictionary<object, object> map, int scene) {
            int saved = SceneManager.creationScene;
            SceneManager.creationScene = scene;
            GameObject copy = new GameObject(g.name, g.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { tag = g.tag, layer = g.layer, isStatic = g.isStatic };
            SceneManager.creationScene = saved;
            copy.SetActive(false);
            map[g] = copy;
            map[g.transform] = copy.transform;
            foreach (Component c in g.components) {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType());
                cc.go = copy;
                copy.components.Add(cc);
                components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in g.transform.children) {
                GameObject cg = CloneTree(child.go, map, scene);
                cg.transform.m_parent = copy.transform;
                copy.transform.children.Add(cg.transform);
                if (child.go.activeSelf) cg.SetActive(true);
            }
            copy.transform.localPosition = g.transform.localPosition;
            copy.transform.localRotation = g.transform.localRotation;
            copy.transform.localScale = g.transform.localScale;
            return copy;
        }

        static bool Serialized(FieldInfo f, bool all) {
            if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return all || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }
        static IEnumerable<FieldInfo> Fields(Type t, Type stop) {
            for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return f;
        }
        static void CopyFields(object from, object to, Dictionary<object, object> map, bool all) {
            Type stop = from is MonoBehaviour ? typeof(MonoBehaviour) : from is Component ? typeof(Component) : typeof(Object);
            foreach (FieldInfo f in Fields(from.GetType(), stop))
                if (Serialized(f, all))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }
        static object CopyValue(object v, Dictionary<object, object> map) {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Array a) {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType) {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object x in list) copy.Add(CopyValue(x, map));
                return copy;
            }
            if (v.GetType().IsDefined(typeof(SerializableAttribute), false) && v.GetType().Assembly != typeof(object).Assembly && !(v is Delegate)) {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType());
                foreach (FieldInfo f in Fields(v.GetType(), null)) if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsLiteral) f.SetValue(copy, CopyValue(f.GetValue(v), map));
                return copy;
            }
            return v;
        }

        // Unity's serializer gives a new script empty [Serializable] objects, lists and arrays where its fields are null.
        internal static void FillSerializable(object target, int depth = 0) {
            if (depth > 6 || target.GetType().Assembly == typeof(Engine).Assembly) return;
            foreach (FieldInfo f in Fields(target.GetType(), typeof(MonoBehaviour))) {
                if (!Serialized(f, false) || f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                object value = null;
                if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (t.IsClass && t != typeof(string) && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                    && t.GetConstructor(Type.EmptyTypes) != null) {
                    value = Activator.CreateInstance(t);
                    FillSerializable(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }
    }

    public static class Time {
        static float m_deltaTime;
        internal static bool inFixedStep;
        public static float time { get; private set; }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : m_deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unity's is wall-clock time; here it is the sum of the fixed frame times, so
        /// WaitForSecondsRealtime counts frames: one second is 50 frames at the default 0.02.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }
        internal static void BeginFrame(float dt) {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            m_deltaTime = dt * timeScale;
            time += m_deltaTime;
        }
        internal static void Reset() { time = fixedTime = unscaledTime = 0; frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
        float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction {
        Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitOn;
        int frame;
        float until;
        internal bool Has(IEnumerator e) { return stack.Contains(e); }

        internal bool Ready(bool endOfFrame) {
            if (!owner) { done = true; return false; }
            if (waitOn is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= frame) return false;
            switch (waitOn) {
                case WaitForSeconds _: return Time.time >= until;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction y: return !y.keepWaiting;
                default: return true;
            }
        }

        internal void Advance() {
            while (!done && stack.Count > 0) {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); } catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waitOn = current;
                frame = Time.frameCount;
                if (current is WaitForSeconds w) until = Time.time + w.seconds;
                return;
            }
            done = true;
        }
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, OSXEditor, LinuxEditor, WebGLPlayer }
    public enum SystemLanguage { English, French, German, Spanish, Italian, Unknown }

    public static class Application {
        static string path;
        public static string persistentDataPath {
            get {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                // Unity builds this path from the company and product names; here it is
                // UNITY_PERSISTENT_DATA_PATH when set, else one folder under the user's local
                // application data, and the folder is created on each read.
                if (string.IsNullOrEmpty(p)) p = path ?? (path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-stand-in"));
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// Fixed answers, whatever the host: never the editor, always playing, always the Linux
        /// player, where Unity reports where it actually runs.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// Settable and English by default; Unity's is read-only and comes from the operating
        /// system.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static void Quit() {
            // Sends OnApplicationQuit to each script, then only stops the Engine's frame loops,
            // where Unity closes the player.
            foreach (Component c in Engine.components.ToList()) Engine.Send(c, "OnApplicationQuit");
            Engine.quit = true;
        }
    }

    public static class Debug {
        /// <summary>
        /// Always false, where Unity's is true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Engine.errors.Add(message + ""); Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { LogError(e); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    }

    public static class Resources {
        /// <summary>
        /// Finished at once, where Unity's unloading takes later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1 }; }
    }

    public partial class Camera : Behaviour {
        public static Camera main {
            get { return Engine.components.OfType<Camera>().FirstOrDefault(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")); }
        }
        // The camera's messages reach its enabled behaviours only, as Unity's.
        List<Component> Enabled() { return gameObject.components.Where(c => c.EngineEnabled).ToList(); }
        internal void Render() {
            foreach (Component c in Enabled()) { Engine.Send(c, "OnPreCull"); Engine.Send(c, "OnPreRender"); }
            // Both textures passed are null and nothing is drawn, where Unity passes the source
            // and destination render textures.
            foreach (Component c in Enabled()) Engine.Send(c, "OnRenderImage", null, null);
            foreach (Component c in Enabled()) Engine.Send(c, "OnPostRender");
        }
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        internal int handle;
        string m_name;
        internal Scene(int handle) { this.handle = handle; m_name = null; m_name = Data?.name; }
        SceneManager.SceneData Data { get { int h = handle; return SceneManager.scenes.FirstOrDefault(s => s.handle == h); } }
        public string name { get { return Data?.name ?? m_name; } }
        public bool isLoaded { get { return Data != null && Data.loaded; } }
        public bool IsValid() { return Data != null; }
        public GameObject[] GetRootGameObjects() {
            int h = handle;
            return Engine.gameObjects.Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager {
        internal class SceneData { public int handle; public string name; public bool loaded; }
        internal static List<SceneData> scenes = new List<SceneData>();
        internal static Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();
        static List<AsyncOperation> operations = new List<AsyncOperation>();
        static int nextHandle = 1, active;
        internal static int creationScene;
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;

        static SceneManager() { Reset(); }
        internal static void Reset() {
            scenes.Clear(); operations.Clear();
            SceneData first = new SceneData { handle = nextHandle++, name = "Untitled", loaded = true };
            scenes.Add(first);
            active = creationScene = first.handle;
        }

        public static int sceneCount { get { return scenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(scenes[index].handle); }
        public static Scene GetActiveScene() { return new Scene(active); }
        public static Scene GetSceneByName(string name) { return new Scene(scenes.FirstOrDefault(s => s.name == name)?.handle ?? 0); }

        /// <summary>
        /// Any name is accepted, and a scene with no registered builder loads empty; Unity logs an
        /// error and returns null for a scene missing from the build.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
            SceneData data = new SceneData { handle = nextHandle++, name = sceneName };
            scenes.Add(data);
            AsyncOperation op = new AsyncOperation { scene = data, mode = mode };
            operations.Add(op);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) {
            SceneData data = scenes.FirstOrDefault(s => s.handle == scene.handle);
            if (data == null) return null;
            AsyncOperation op = new AsyncOperation { scene = data, unload = true };
            operations.Add(op);
            return op;
        }

        // Each frame a load moves on by a third up to 0.9, where it waits for allowSceneActivation; it then runs
        // the scene's builder. An unload destroys the scene's objects the frame after it is asked.
        internal static void Tick() {
            foreach (AsyncOperation op in operations.ToList()) {
                if (!scenes.Contains(op.scene)) { operations.Remove(op); op.Finish(); continue; }
                if (op.unload) {
                    Scene gone = new Scene(op.scene.handle);
                    foreach (GameObject g in gone.GetRootGameObjects()) Engine.DestroyNow(g);
                    scenes.Remove(op.scene);
                    if (active == op.scene.handle) active = creationScene = scenes[0].handle;
                    operations.Remove(op);
                    op.Finish();
                    sceneUnloaded?.Invoke(gone);
                } else if (op.progress < 0.9f) {
                    // Progress goes 0.3, 0.6, 0.9 over three Ticks, so with activation allowed the
                    // scene is built on the fourth Tick after the request; Unity's progress
                    // follows the actual loading.
                    op.progress = Math.Min(0.9f, op.progress + 0.3f);
                } else if (op.allowSceneActivation) {
                    if (op.mode == LoadSceneMode.Single)
                        foreach (SceneData s in scenes.Where(s => s != op.scene && s.loaded).ToList()) UnloadSceneAsync(new Scene(s.handle));
                    int saved = creationScene;
                    creationScene = op.scene.handle;
                    // The scene's objects come from the builder registered under its name, made
                    // while creationScene points at this scene so they belong to it, instead of
                    // from a scene file.
                    if (builders.TryGetValue(op.scene.name, out Action<Scene> build)) build(new Scene(op.scene.handle));
                    creationScene = saved;
                    op.scene.loaded = true;
                    operations.Remove(op);
                    op.Finish();
                    sceneLoaded?.Invoke(new Scene(op.scene.handle), op.mode);
                }
            }
        }
    }
}

namespace UnityEngine {
    public class AsyncOperation : YieldInstruction {
        internal SceneManagement.SceneManager.SceneData scene;
        internal SceneManagement.LoadSceneMode mode;
        internal bool unload;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Finish() { progress = 1f; isDone = true; completed?.Invoke(this); }
    }
}
