// Stand-in for the engine's renderers: they keep their materials and settings, and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material[] shared = Array.Empty<Material>();
        bool instanced;
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set
            {
                shared = (Material[])(value ?? Array.Empty<Material>()).Clone();
                instanced = false;
            }
        }

        // The first read makes the renderer's own copies, as the engine does.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    shared = shared.Select(m => m == null ? null : new Material(m)).ToArray();
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set
            {
                shared = (Material[])(value ?? Array.Empty<Material>()).Clone();
                instanced = true;
            }
        }

        public Material material
        {
            get
            {
                var m = materials;
                return m.Length > 0 ? m[0] : null;
            }
            set => materials = new[] { value };
        }

        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(materials);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = Array.Empty<Transform>();
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] points = Array.Empty<Vector3>();

        public float widthMultiplier { get; set; } = 1f;

        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];

        public void SetPositions(Vector3[] positions)
        {
            for (var i = 0; i < Math.Min(positions.Length, points.Length); i++) points[i] = positions[i];
        }
    }

    // Particles are not simulated: the system keeps whether it plays and its module settings.
    public partial class ParticleSystem : Component
    {
        bool playing;
        bool emissionEnabled = true;
        MinMaxCurve rate = 10f;

        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var p in Family(withChildren)) p.playing = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Family(withChildren)) p.playing = false;
        }

        IEnumerable<ParticleSystem> Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) => this.system = system;

            public bool enabled
            {
                get => system.emissionEnabled;
                set => system.emissionEnabled = value;
            }

            public MinMaxCurve rateOverTime
            {
                get => system.rate;
                set => system.rate = value;
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public MinMaxCurve(float constant) => this.constant = constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public partial class TextMesh : Component
    {
        public string text { get; set; } = "";
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }
}
