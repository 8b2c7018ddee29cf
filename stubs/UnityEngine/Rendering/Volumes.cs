// Stand-in for UnityEngine.Rendering and .Universal: volumes, profiles and pipeline settings that keep their values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public partial class Volume : Behaviour
    {
        VolumeProfile own;

        public float weight { get; set; } = 1f;
        public VolumeProfile sharedProfile { get; set; }

        // The volume's own copy of the shared profile, made on first use.
        public VolumeProfile profile
        {
            get
            {
                if (own == null)
                {
                    own = ScriptableObject.CreateInstance<VolumeProfile>();
                    if (sharedProfile != null) own.components.AddRange(sharedProfile.components.Select(c => Object.Instantiate(c)));
                }
                return own;
            }
            set => own = value;
        }
    }

    public partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// Components of a subclass of T also match here; Unity's TryGet matches only components of
        /// exactly type T.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public sealed partial class VolumeManager
    {
        public static VolumeManager instance { get; } = new VolumeManager();

        // The volumes on active objects in the given layers.
        public Volume[] GetVolumes(LayerMask layerMask) => StandIn.Engine.Objects.ToArray()
            .Where(g => !g.destroyed && g.activeInHierarchy && (layerMask.value & (1 << g.layer)) != 0)
            .SelectMany(g => g.components.OfType<Volume>()).Where(v => v.enabled).ToArray();
    }

    public partial class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public partial class VolumeParameter<T>
    {
        public bool overrideState;
        public T value;

        public VolumeParameter(T value, bool overrideState = false)
        {
            this.value = value;
            this.overrideState = overrideState;
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(VolumeParameter<T> p) => p.value;
    }

    public partial class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public static partial class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
        public static RenderPipelineAsset currentRenderPipeline => QualitySettings.renderPipeline ?? renderPipelineAsset;
    }

    public partial class RenderPipelineAsset : ScriptableObject
    {
    }

    public partial struct SphericalHarmonicsL2
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed partial class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }

    public partial class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public int msaaSampleCount { get; set; } = 1;
        public float renderScale { get; set; } = 1f;
        public AMDFSR amdFSR { get; set; } = AMDFSR.Off;
        public bool supportsCameraDepthTexture { get; set; }
        public bool supportsCameraOpaqueTexture { get; set; }
        public bool supportsHDR { get; set; } = true;
        public bool supportsDynamicBatching { get; set; }
        public bool supportsMixedLighting { get; set; } = true;
        public bool supportsTerrainHoles { get; set; } = true;
        public bool supportsSoftShadows { get; set; }
        public bool useSRPBatcher { get; set; } = true;
        public LightRenderingMode mainLightRenderingMode { get; set; } = LightRenderingMode.PerPixel;
        public int mainLightShadowmapResolution { get; set; } = 2048;
        public LightRenderingMode additionalLightsRenderingMode { get; set; } = LightRenderingMode.PerPixel;
        public int additionalLightsShadowmapResolution { get; set; } = 2048;
        public float shadowDistance { get; set; } = 50f;
        public int shadowCascadeCount { get; set; } = 1;
    }

    // The pipeline's AMD FidelityFX upscaling mode; Off leaves the frame at render scale.
    public enum AMDFSR
    {
        Off = -1,
        UltraQuality = 0,
        Quality = 1,
        Balanced = 2,
        Performance = 3
    }

    // Per-camera settings of the pipeline.
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
    }

    public enum LightRenderingMode
    {
        Disabled = 0,
        PerVertex = 2,
        PerPixel = 1
    }
}
