// Stands in for Unity's drawing and media types as plain data (no renderer, no sound): Material, Shader, Texture2D, TextAsset, Renderer, Camera, Mesh, Animation, Collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        internal Shader() { }
        public static Shader Find(string name)
        {
            Shader s;
            return name != null && Host.shaders.TryGetValue(name, out s) ? s : null;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Vector2 mainTextureOffset;
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Only the name, shader and texture offset are copied, whereas Unity's copy constructor
        /// copies every property of the source material.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            mainTextureOffset = source.mainTextureOffset;
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Renderer : Component
    {
        public Material material;
        public Material[] materials = new Material[0];
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
    }

    public class Mesh : Object
    {
        public int subMeshCount = 1;

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // No geometry is merged; only subMeshCount changes, unlike Unity, which builds the
            // combined vertices and triangles.
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public class AnimationState
    {
        public string name;
        public float speed = 1f;
        public WrapMode wrapMode;
        public float time;
        public float length;
        public static implicit operator bool(AnimationState s) { return !ReferenceEquals(s, null); }
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationState playing;
        double playStart;
        public bool playAutomatically = true;
        public AnimationCullingType cullingType;

        /// <summary>Host call: a clip of that name and length in seconds.</summary>
        public AnimationState AddState(string name, float length)
        {
            return states[name] = new AnimationState { name = name, length = length };
        }

        public AnimationState this[string name]
        {
            get { AnimationState s; return name != null && states.TryGetValue(name, out s) ? s : null; }
        }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            playing = s;
            playStart = Time.timeD - s.time / (s.speed == 0 ? 1 : s.speed);
            return true;
        }

        /// <summary>
        /// Switches at once with no blend, unlike Unity, which fades the weights over time.
        /// </summary>
        public void CrossFade(string name) { Play(name); }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            if (s == null || s != playing) return false;
            if (s.wrapMode == WrapMode.Loop) return true;
            return (Time.timeD - playStart) * s.speed < s.length;
        }
    }

    /// <summary>A box of `size` around its transform's position.</summary>
    public class Collider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);

        /// <summary>
        /// An axis-aligned box test that ignores rotation and scale, whereas Unity's box colliders
        /// turn and scale with their transform.
        /// </summary>
        internal bool Overlaps(Collider o)
        {
            Vector3 a = transform.position, b = o.transform.position;
            return Math.Abs(a.x - b.x) * 2 < size.x + o.size.x
                && Math.Abs(a.y - b.y) * 2 < size.y + o.size.y
                && Math.Abs(a.z - b.z) * 2 < size.z + o.size.z;
        }
    }

    public class Collision
    {
        public Collision(Collider collider) { this.collider = collider; }
        public Collider collider { get; private set; }
    }
}
