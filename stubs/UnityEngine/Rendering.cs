// Stand-in for Unity's rendering objects (Camera's members, Renderer, MeshRenderer, SkinnedMeshRenderer,
// MeshFilter, Mesh, Material, Shader, textures, Graphics, Light, ParticleSystem, Gizmos; Unity engine, not
// available here). Nothing is drawn: materials and shaders keep the values set on them, a camera keeps its command
// buffers and projects points with its transform and field of view, meshes keep and combine their arrays.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine {
    public partial class Camera {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        float m_aspect = -1f;
        float[] m_cullDistances = new float[32];
        [NonSerialized] Dictionary<CameraEvent, List<CommandBuffer>> buffers;

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return m_aspect > 0f ? m_aspect : pixelWidth / (float)pixelHeight; } set { m_aspect = value; } }
        public void ResetAspect() { m_aspect = -1f; }
        public float[] layerCullDistances { get { return (float[])m_cullDistances.Clone(); } set { m_cullDistances = (float[])value.Clone(); } }

        // Perspective projection: x, y in pixels from the bottom left, z the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((p.x / (h * aspect) + 1f) * 0.5f * pixelWidth, (p.y / h + 1f) * 0.5f * pixelHeight, p.z);
        }

        List<CommandBuffer> Buffers(CameraEvent evt) {
            if (buffers == null) buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
            if (!buffers.TryGetValue(evt, out List<CommandBuffer> list)) buffers[evt] = list = new List<CommandBuffer>();
            return list;
        }
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { Buffers(evt).Add(buffer); }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { Buffers(evt).Remove(buffer); }
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) { return Buffers(evt).ToArray(); }
    }

    public class Renderer : Component {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] bool instanced;
        internal override bool EngineEnabled { get { return enabled; } }

        public Material sharedMaterial {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        // As Unity's: the first access gives this renderer its own copies of its materials.
        public Material[] materials {
            get {
                if (!instanced) {
                    sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return (Material[])sharedMaterials.Clone();
            }
            set { sharedMaterials = (Material[])value.Clone(); instanced = true; }
        }
        public Material material {
            get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer {
        public Mesh sharedMesh;
        List<float> weights = new List<float>();
        public float GetBlendShapeWeight(int index) { return index >= 0 && index < weights.Count ? weights[index] : 0f; }
        public void SetBlendShapeWeight(int index, float value) {
            while (weights.Count <= index) weights.Add(0f);
            weights[index] = value;
        }
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh;
        [NonSerialized] bool instanced;
        // As Unity's: the first access gives this filter its own copy of its mesh.
        public Mesh mesh {
            get {
                if (!instanced && sharedMesh != null) sharedMesh = new Mesh(sharedMesh) { name = sharedMesh.name + " Instance" };
                instanced = true;
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public struct CombineInstance {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object {
        Vector3[] m_vertices = new Vector3[0];
        int[] m_triangles = new int[0];
        List<string> blendShapes = new List<string>();
        public Mesh() { }
        /// <summary>
        /// Internal copy used by MeshFilter.mesh; it shares the arrays returned by the source's
        /// cloning getters and copies only the blend shape names.
        /// </summary>
        internal Mesh(Mesh m) { m_vertices = m.vertices; m_triangles = m.triangles; subMeshCount = m.subMeshCount; blendShapes.AddRange(m.blendShapes); }

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])value.Clone(); } }
        public int vertexCount { get { return m_vertices.Length; } }
        public int subMeshCount { get; set; } = 1;

        public int GetBlendShapeIndex(string blendShapeName) { return blendShapes.IndexOf(blendShapeName); }
        /// <summary>
        /// Only the shape's name is kept here and the weight and deltas are ignored, whereas Unity
        /// stores them as a frame of that shape.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) {
            if (!blendShapes.Contains(shapeName)) blendShapes.Add(shapeName);
        }

        // Appends every instance's vertices (moved by its matrix when useMatrices) and triangles into this mesh.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false) {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            foreach (CombineInstance c in combine) {
                if (c.mesh == null) continue;
                int start = verts.Count;
                verts.AddRange(useMatrices ? c.mesh.m_vertices.Select(c.transform.MultiplyPoint3x4) : c.mesh.m_vertices);
                tris.AddRange(c.mesh.m_triangles.Select(i => i + start));
            }
            m_vertices = verts.ToArray();
            m_triangles = tris.ToArray();
            // Without merging, only the submesh count changes here and all triangles stay in one
            // array, whereas Unity keeps one submesh per instance; null meshes are skipped above
            // but still counted here.
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
        }
    }

    public class Shader : Object {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        static Shader() { Engine.OnReset += globals.Clear; }

        /// <summary>
        /// Gives a new shader for any name, whereas Unity's Shader.Find returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) {
            // IDs start at 1 in first-use order and are kept across Engine.OnReset, which clears
            // only the globals.
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        internal static T Get<T>(Dictionary<int, object> values, string name, T fallback) {
            return values.TryGetValue(PropertyToID(name), out object v) ? (T)v : fallback;
        }
        public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
        public static float GetGlobalFloat(string name) { return Get(globals, name, 0f); }
    }

    public class Material : Object {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<int, object> kv in source.values) values[kv.Key] = kv.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public float GetFloat(string name) { return Shader.Get(values, name, 0f); }
        public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
        public Color GetColor(string name) { return Shader.Get(values, name, default(Color)); }
        public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        // A texture's scale and offset live in its "_ST" vector (scale x, y, offset x, y), as in Unity's shaders.
        Vector4 ST(string name) { return Shader.Get(values, name + "_ST", new Vector4(1f, 1f, 0f, 0f)); }
        public void SetTextureOffset(string name, Vector2 value) { Vector4 st = ST(name); SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y)); }
        public Vector2 GetTextureScale(string name) { Vector4 st = ST(name); return new Vector2(st.x, st.y); }
    }

    // Values for one draw, over those of its material.
    public class MaterialPropertyBlock {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public float GetFloat(string name) { return Shader.Get(values, name, 0f); }
    }

    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class RenderTexture : Texture {
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public static class Graphics {
        /// <summary>
        /// Empty here, while Unity copies the source into the destination, so a destination texture
        /// keeps nothing of a blit.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    // The editor's debug drawing: keeps its colour and matrix, draws nothing.
    public static class Gizmos {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public enum LightType { Spot, Directional, Point, Area }

    public sealed class Light : Behaviour {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public sealed class ParticleSystem : Component {
        bool emissionEnabled = true;
        MinMaxCurve rate = 10f;
        MinMaxGradient startColor = Color.white;
        [NonSerialized] bool playing = true;

        public bool isPlaying { get { return playing && gameObject.activeInHierarchy; } }
        public void Play(bool withChildren = true) { foreach (ParticleSystem p in Family(withChildren)) p.playing = true; }
        public void Stop(bool withChildren = true) { foreach (ParticleSystem p in Family(withChildren)) p.playing = false; }
        IEnumerable<ParticleSystem> Family(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

        public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
        public MainModule main { get { return new MainModule { ps = this }; } }

        // Unity's modules are handles onto their particle system: setting a member changes the system.
        public struct EmissionModule {
            internal ParticleSystem ps;
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return ps.rate; } set { ps.rate = value; } }
        }
        public struct MainModule {
            internal ParticleSystem ps;
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
        }
        [Serializable]
        public struct MinMaxCurve {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
        [Serializable]
        public struct MinMaxGradient {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }
}

namespace UnityEngine.Rendering {
    public enum CameraEvent { BeforeLighting = 6, AfterImageEffectsOpaque = 13 }
    public enum BuiltinRenderTextureType { CameraTarget = 2, ResolvedDepth = 5, GBuffer0 = 10, GBuffer1 = 11, GBuffer2 = 12 }

    public struct RenderTargetIdentifier {
        BuiltinRenderTextureType type;
        int nameID;
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = -1; }
        public RenderTargetIdentifier(int nameID) { type = 0; this.nameID = nameID; }
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public override string ToString() { return nameID >= 0 ? "NameID " + nameID : "Type " + type; }
    }

    // Keeps the commands recorded into it, in order; nothing runs them.
    public class CommandBuffer {
        // Stand-in only: a recorded command, its name and arguments.
        public struct Command { public string op; public object[] args; }
        public readonly List<Command> commands = new List<Command>();
        public string name { get; set; } = "";
        void Add(string op, params object[] args) { commands.Add(new Command { op = op, args = args }); }

        public void Clear() { commands.Clear(); }
        public void Release() { commands.Clear(); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point,
            RenderTextureFormat format = RenderTextureFormat.Default) {
            Add("GetTemporaryRT", nameID, width, height, depthBuffer, filter, format);
        }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { Add("SetRenderTarget", color, depth); }
        public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth) { Add("SetRenderTarget", colors.Clone(), depth); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { Add("Blit", source, dest); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) {
            Add("DrawMesh", mesh, matrix, material, submeshIndex, shaderPass, properties);
        }
    }
}
