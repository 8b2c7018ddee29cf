// Stand-in for UnityEngine.AnimationCurve, Keyframe and Gradient: real evaluation over their keys.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Curve.Clone();
            set => m_Curve = (value ?? Array.Empty<Keyframe>()).OrderBy(k => k.time).ToArray();
        }

        public int length => m_Curve.Length;

        // Cubic Hermite between the two keys around the time, clamped at the ends.
        public float Evaluate(float time)
        {
            var k = m_Curve ?? Array.Empty<Keyframe>();
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            var i = 0;
            while (k[i + 1].time < time) i++;
            Keyframe a = k[i], b = k[i + 1];
            var dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            var t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public partial class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// Both getters hand back the stored array itself, unlike Unity, which returns a copy, so
        /// changing an element of it here changes the gradient.
        /// </summary>
        public GradientColorKey[] colorKeys { get => m_ColorKeys; set => m_ColorKeys = value.OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => m_AlphaKeys; set => m_AlphaKeys = value.OrderBy(k => k.time).ToArray(); }

        // Linear blend between the keys on each side of the time.
        public Color Evaluate(float time)
        {
            var c = Blend(m_ColorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            var a = Blend(m_AlphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))).ToArray(), time);
            return new Color(c.x, c.y, c.z, a.x);
        }

        static Vector4 Blend((float time, Vector4 v)[] keys, float t)
        {
            if (keys.Length == 0) return Vector4.one;
            if (t <= keys[0].time) return keys[0].v;
            for (var i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].time)
                {
                    var span = keys[i].time - keys[i - 1].time;
                    return Vector4.Lerp(keys[i - 1].v, keys[i].v, span > 0f ? (t - keys[i - 1].time) / span : 1f);
                }
            }
            return keys[keys.Length - 1].v;
        }
    }
}
