// Stand-in for the engine's screen, cursor, render/quality settings and system info: plain values for a machine without a GPU.
using System;
using System.Linq;

namespace UnityEngine
{
    public static partial class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 until SetResolution is called, whereas the engine reports the real
        /// window or display size.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        /// <summary>
        /// Holds only the current size, whereas the engine lists every resolution the display
        /// supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size shows at once here, whereas the engine applies a resolution change only
            // after the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static partial class QualitySettings
    {
        /// <summary>
        /// Three fixed level names, with High (index 2) selected at start, whereas the engine reads
        /// the quality levels set up in the project.
        /// </summary>
        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;
        static int level = 2;
        static readonly Rendering.RenderPipelineAsset[] assets = new Rendering.RenderPipelineAsset[3];

        /// <summary>
        /// applyExpensiveChanges is ignored here.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);

        public static Rendering.RenderPipelineAsset GetRenderPipelineAssetAt(int index) => assets[index];

        public static Rendering.RenderPipelineAsset renderPipeline
        {
            get => assets[level];
            set => assets[level] = value;
        }
    }

    public static partial class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential,
        ExponentialSquared
    }

    public static partial class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = Array.Empty<LightmapData>();
        public static LightProbes lightProbes { get; set; }
    }

    public partial class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public sealed partial class LightProbes : Object
    {
        public Rendering.SphericalHarmonicsL2[] bakedProbes { get; set; } = Array.Empty<Rendering.SphericalHarmonicsL2>();

        /// <summary>
        /// Never raised in this stub: Tetrahedralize raises only tetrahedralizationCompleted.
        /// </summary>
        public static event Action needsRetetrahedralization;
        public static event Action tetrahedralizationCompleted;

        public static void Tetrahedralize() => tetrahedralizationCompleted?.Invoke();
    }

    public static partial class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceModel => Environment.MachineName;
        public static string deviceName => Environment.MachineName;

        // Stable for this machine and user.
        public static string deviceUniqueIdentifier
        {
            get
            {
                var bytes = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The memory the .NET garbage collector sees as available, in MiB, whereas the engine
        /// reports the machine's physical memory.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// The process architecture name, rather than the processor model the engine reports.
        /// </summary>
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Always 0 here, whereas the engine gives the processor frequency in MHz.
        /// </summary>
        public static int processorFrequency => 0;
        /// <summary>
        /// Any system that is neither Windows nor macOS counts as Linux here, where the engine
        /// would give Other.
        /// </summary>
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows
            : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Linux;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;

        // No graphics device: the values of the engine's null device.
        public static int graphicsDeviceID => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "Unity Technologies";
        public static int graphicsDeviceVendorID => 0;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static bool graphicsUVStartsAtTop => false;
        public static bool graphicsMultiThreaded => false;
        public static RenderingThreadingMode renderingThreadingMode => RenderingThreadingMode.Direct;
        public static int maxComputeBufferInputsDomain => 0;
        public static int maxComputeBufferInputsHull => 0;
        public static int maxComputeBufferInputsCompute => 0;
        public static int maxComputeBufferInputsGeometry => 0;
        public static int maxComputeBufferInputsFragment => 0;
        public static int maxComputeBufferInputsVertex => 0;
        public static int maxComputeWorkGroupSize => 0;
        public static int maxComputeWorkGroupSizeX => 0;
        public static int maxComputeWorkGroupSizeY => 0;
        public static int maxComputeWorkGroupSizeZ => 0;
        public static int maxCubemapSize => 0;
        public static int maxTextureSize => 0;
        public static NPOTSupport npotSupport => NPOTSupport.None;
        public static bool usesReversedZBuffer => false;
        public static bool supportsTextureWrapMirrorOnce => false;
        public static bool supportsMultisampleAutoResolve => false;
        public static int supportsMultisampled2DArrayTextures => 0;
        public static int supportsMultisampledTextures => 0;
        public static int supportedRandomWriteTargetCount => 0;
        public static bool supportsSeparatedRenderTargetsBlend => false;
        public static int supportedRenderTargetCount => 0;
        public static bool supportsSparseTextures => false;
        public static bool supports32bitsIndexBuffer => false;
        public static bool supportsHardwareQuadTopology => false;
        public static bool supportsInstancing => false;
        public static bool supportsRenderTargetArrayIndexFromVertexShader => false;
        public static bool supportsTessellationShaders => false;
        public static bool supportsGeometryShaders => false;
        public static bool supportsComputeShaders => false;
        public static HDRDisplaySupportFlags hdrDisplaySupportFlags => HDRDisplaySupportFlags.None;
        public static bool supportsStoreAndResolveAction => false;
        public static bool usesLoadStoreActions => false;
        public static bool supportsMipStreaming => false;
        public static bool hasMipMaxLevel => false;
        public static int constantBufferOffsetAlignment => 0;
        public static bool supportsSetConstantBuffer => false;
        public static bool supportsRayTracing => false;
        public static bool supportsAsyncGPUReadback => false;
        public static bool supportsGraphicsFence => false;
        public static bool supportsGpuRecorder => false;
        public static bool supportsAsyncCompute => false;
        public static bool supportsMultiview => false;
        public static bool supportsConservativeRaster => false;
        public static CopyTextureSupport copyTextureSupport => CopyTextureSupport.None;
        public static bool supports2DArrayTextures => false;
        public static bool supportsCubemapArrayTextures => false;
        public static bool supports3DTextures => false;
        public static bool supportsCompressed3DTextures => false;
        public static bool supports3DRenderTextures => false;
        public static bool supportsShadows => false;
        public static bool supportsMotionVectors => false;
        public static bool supportsRawShadowDepthSampling => false;
        public static bool hasHiddenSurfaceRemovalOnGPU => false;
        public static bool hasDynamicUniformArrayIndexingInFragmentShaders => false;
        public static bool supportsVibration => false;
        public static bool supportsAudio => false;
        public static bool supportsLocationService => false;
        public static bool supportsGyroscope => false;
        public static bool supportsAccelerometer => false;
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public enum OperatingSystemFamily
    {
        Other,
        MacOSX,
        Windows,
        Linux
    }

    public enum NPOTSupport
    {
        None,
        Restricted,
        Full
    }

    [Flags]
    public enum CopyTextureSupport
    {
        None = 0
    }

    public enum RenderingThreadingMode
    {
        Direct
    }

    [Flags]
    public enum HDRDisplaySupportFlags
    {
        None = 0
    }
}
