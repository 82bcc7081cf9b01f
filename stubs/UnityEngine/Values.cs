// Stand-in for the parts of Unity that only keep values: renderers, materials, meshes, lines, curves, cameras,
// the screen and cursor, skyboxes, particles, audio, layers and the attributes the scripts use. Nothing is drawn
// or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool ownMaterial;

        /// <summary>On first read the renderer gets its own copy of its shared material.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
                ownMaterial = true;
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader with that name in this stub, whereas Unity's Shader.Find
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureOffset;
        Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { name = shader?.name; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }

        public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
        public void SetInt(string propertyName, int value) { properties[propertyName] = value; }
        public int GetInt(string propertyName) => properties.TryGetValue(propertyName, out object v) && v is int i ? i : 0;

        public void CopyPropertiesFromMaterial(Material source)
        {
            color = source.color;
            mainTextureOffset = source.mainTextureOffset;
            properties = new Dictionary<string, object>(source.properties);
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];

        /// <summary>Joins each instance's mesh moved by its matrix, skipping instances with no mesh.</summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            // Only vertex positions are combined here. Unity's CombineMeshes also merges
            // triangles, normals and the other mesh data.
            vertices = combine.Where(c => c.mesh != null)
                .SelectMany(c => c.mesh.vertices.Select(v => c.transform.MultiplyPoint3x4(v))).ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Reading mesh returns the shared mesh itself in this stub, while Unity gives the filter
        /// its own copy on first read.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class LineRenderer : Renderer
    {
        public int numPositions;
        public AnimationCurve widthCurve = new AnimationCurve(new Keyframe(0, 1));
        Vector3[] positions = new Vector3[0];

        /// <summary>Takes the first numPositions points.</summary>
        public void SetPositions(Vector3[] points)
        {
            positions = new Vector3[numPositions];
            Array.Copy(points, positions, Math.Min(numPositions, points.Length));
        }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        Keyframe[] frames;
        public AnimationCurve(params Keyframe[] keys) { frames = (Keyframe[])keys.Clone(); }

        /// <summary>A copy: changing its elements leaves the curve as it was.</summary>
        public Keyframe[] keys
        {
            get { return (Keyframe[])frames.Clone(); }
            set { frames = (Keyframe[])value.Clone(); }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        internal static readonly List<Camera> all = new List<Camera>();

        internal override void OnAttach() { all.Add(this); }

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main =>
            all.FirstOrDefault(c => !c.destroyed && c.isEnabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));

        /// <summary>From the camera's position through pixel p, fieldOfView being the vertical angle.</summary>
        public Ray ScreenPointToRay(Vector3 p)
        {
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            float aspect = Screen.width / (float)Screen.height;
            var local = new Vector3((p.x / Screen.width * 2 - 1) * tan * aspect, (p.y / Screen.height * 2 - 1) * tan, 1);
            // The ray starts at the camera's position here; in Unity it starts on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, settable sizes in this stub, whereas Unity reports the actual window
        /// size through read-only properties.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public class Skybox : Behaviour
    {
        public Material material;
    }

    public class ParticleSystem : Component
    {
        Color color = Color.white;
        float rate = 10;

        public MainModule main => new MainModule { system = this };
        public EmissionModule emission => new EmissionModule { system = this };

        /// <summary>Writes through to its system.</summary>
        public struct MainModule
        {
            internal ParticleSystem system;
            public Color startColor { get { return system.color; } set { system.color = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public float rateOverTime { get { return system.rate; } set { system.rate = value; } }
        }

        public struct Particle { }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = lengthSamples / (float)frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        public float spatialBlend;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying becomes true whenever a clip is set and never goes back to false, unlike
        /// Unity, where it turns false when the clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
    }

    public class AudioLowPassFilter : Behaviour { }

    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];
        public int value;

        /// <summary>
        /// Only layer 0 is named here, while Unity also names its other built-in layers, such as
        /// Ignore Raycast and UI.
        /// </summary>
        static LayerMask() { names[0] = "Default"; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }
}
