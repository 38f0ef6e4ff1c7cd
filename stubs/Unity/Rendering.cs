// Stand-in of Unity's rendering components and assets: Renderer kinds, Material (properties in a dictionary), Shader, Mesh,
// MeshFilter, ParticleSystem, Light, LODGroup, Camera, Canvas and CanvasGroup.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        public Shader() { }
        public Shader(string name) { this.name = name; }

        /// <summary>A shader of that name (one object per name).</summary>
        public static Shader Find(string name)
        {
            Shader s = Resources.FindObjectsOfTypeAll<Shader>().FirstOrDefault(x => x.name == name);
            // In this stub an unknown name gives a new Shader of that name. Unity's Shader.Find
            // returns null when no shader has that name.
            return s ?? new Shader(name);
        }
    }

    /// <summary>Named shader properties (floats, colours, textures) held in a dictionary; setting one declares it.</summary>
    public partial class Material : Object
    {
        private Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            _properties["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _properties = new Dictionary<string, object>(source._properties);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        /// <summary>
        /// This is true only for properties set on this material, plus _Color, which the Shader
        /// constructor sets. Unity answers from the properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) => _properties.ContainsKey(name);
        public void SetFloat(string name, float value) => _properties[name] = value;
        public float GetFloat(string name) => _properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => _properties[name] = value;
        public Color GetColor(string name) => _properties.TryGetValue(name, out object v) && v is Color c ? c : Color.clear;
    }

    public partial class Mesh : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
        public bool isReadable { get; set; } = true;
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Base of renderers: enabled flag and materials; bounds come from the mesh (or a unit box) at the transform.</summary>
    public partial class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return _materials.Length > 0 ? _materials[0] : null; } set { _materials = new[] { value }; } }
        public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = value != null ? (Material[])value.Clone() : new Material[0]; } }

        public Bounds bounds
        {
            get
            {
                Mesh m = LocalMesh;
                Bounds local = m != null ? m.bounds : new Bounds(Vector3.zero, Vector3.one);
                Vector3 e = local.extents;
                Bounds b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return b;
            }
        }

        protected virtual Mesh LocalMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        protected override Mesh LocalMesh => sharedMesh;
    }

    public partial class LineRenderer : Renderer
    {
    }

    public partial class TrailRenderer : Renderer
    {
    }

    public partial class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemShapeType { Sphere = 0, Box = 5, Mesh = 6, MeshRenderer = 13, SkinnedMeshRenderer = 14 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>Particle emitter: playing state and the shape module.</summary>
    public partial class ParticleSystem : Component
    {
        private bool _shapeEnabled = true;
        private ParticleSystemShapeType _shapeType = ParticleSystemShapeType.Sphere;
        private Mesh _shapeMesh;
        private MeshRenderer _shapeMeshRenderer;
        private SkinnedMeshRenderer _shapeSkinned;

        public bool isPlaying { get; private set; } = true;
        /// <summary>
        /// Nothing in this stub ever raises particleCount above zero. In Unity it counts the live
        /// particles.
        /// </summary>
        public int particleCount { get; private set; }
        public ShapeModule shape => new ShapeModule(this);

        public void Play(bool withChildren) { isPlaying = true; ForChildren(withChildren, p => p.Play(false)); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            isPlaying = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                particleCount = 0;
            }
            ForChildren(withChildren, p => p.Stop(false, stopBehavior));
        }

        private void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (withChildren)
            {
                foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this))
                {
                    action(p);
                }
            }
        }

        /// <summary>View on the system's shape settings; setters write through to the system.</summary>
        public partial struct ShapeModule
        {
            private readonly ParticleSystem _ps;

            internal ShapeModule(ParticleSystem ps) { _ps = ps; }

            public bool enabled { get { return _ps._shapeEnabled; } set { _ps._shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return _ps._shapeType; } set { _ps._shapeType = value; } }
            public Mesh mesh { get { return _ps._shapeMesh; } set { _ps._shapeMesh = value; } }
            public MeshRenderer meshRenderer { get { return _ps._shapeMeshRenderer; } set { _ps._shapeMeshRenderer = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return _ps._shapeSkinned; } set { _ps._shapeSkinned = value; } }
        }
    }

    public partial class Light : Behaviour
    {
    }

    public partial struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
    }

    public partial class LODGroup : Component
    {
        private LOD[] _lods = new LOD[0];

        public bool enabled { get; set; } = true;
        public LOD[] GetLODs() => (LOD[])_lods.Clone();
        public void SetLODs(LOD[] lods) { _lods = lods != null ? (LOD[])lods.Clone() : new LOD[0]; }
    }

    /// <summary>Camera; Camera.main is the first enabled camera on an active object tagged "MainCamera".</summary>
    public partial class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// <summary>UI root; a root overlay canvas covers the screen.</summary>
    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;
        public Canvas rootCanvas => GetComponentsInParent<Canvas>(true).LastOrDefault() ?? this;
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
