/*
 * Files in-game bug reports as Trello cards. Start, which Unity runs as a coroutine, builds a
 * system-information text once and connects to Trello. It selects the configured board and creates
 * the bug list when that list is missing. SendReport adds version, game mode and email to the
 * description, creates the card and starts SendReportRoutine. That routine uploads the card first
 * and then attaches screenshots, a copy of the player log, the system text and the chosen save
 * file to the returned card id. Start must finish before SendReport runs, because both the trello
 * field and the cached lists come from it.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Util;
using DG.TrelloAPI;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Profiling;

namespace Undying
{
    /// <summary>
    /// Pages reach this manager through the Singleton Instance, and it holds one Trello session for
    /// the game.
    /// </summary>
    public class BugReportManager : Singleton<BugReportManager>
    {
        /// <summary>
        /// Credentials handed to the Trello constructor in Start; the board name below is matched
        /// by SetCurrentBoard only after the boards have been fetched.
        /// </summary>
        [Header("Personal Trello Information")]
        public string yourKey = "Your Key";
        public string yourToken = "Your Token";
        public string currentBoard = "Your Trello Board";

        [Space(15)]
        [Tooltip("Places new uploaded cards on top of the list")]
        public bool newCardsOnTop = true;

        [Space(15)]
        public string bugListName = "BUGS";

        /// <summary>
        /// Created in Start, and SendReport and SendReportRoutine rely on it already being set.
        /// </summary>
        private Trello trello;

        /// <summary>
        /// Built each time Start runs and uploaded unchanged with every report as systemInfo.txt.
        /// </summary>
        private string systemInfo;

        /// <summary>
        /// Fired at the end of SendReportRoutine and then cleared, so a listener set for one report
        /// never fires for the next one and must be assigned again per report.
        /// </summary>
        public Action OnSendComplete;

        /// <summary>
        /// ExpandEnvironmentVariables replaces %USERPROFILE% with the user's profile folder, and
        /// the company and product names complete the per-user LocalLow data folder that the save
        /// paths below also use.
        /// </summary>
        private string logPath => Environment.ExpandEnvironmentVariables("%USERPROFILE%/AppData/LocalLow/" + Application.companyName + "/" + Application.productName + "/Player.log");
        /// <summary>
        /// Target of the log copy in SendReportRoutine; the upload reads this copy rather than
        /// Player.log itself.
        /// </summary>
        private string logPathCopy => Environment.ExpandEnvironmentVariables("%USERPROFILE%/AppData/LocalLow/" + Application.companyName + "/" + Application.productName + "/output_logCopy.txt");

        /// <summary>
        /// Story mode: slots 0 to 9 give SlotN.storyworld, and any other slot, such as -1, falls
        /// back to auto.storyworld. Endless mode: slots 0 to 9 give EndlessMode/SlotN.endlessworld,
        /// and anything else returns null. Other modes return null. Example: StoryMode with slot 3
        /// gives .../Slot3.storyworld, and EndlessMode with slot 10 gives null.
        /// </summary>
        private string getSaveFilePath(GameModeType gameMode, int slot)
        {
            string customSavePath = null;
            if (gameMode == GameModeType.StoryMode)
            {
                string saveName = "auto" + ".storyworld";
                if (slot >= 0 && slot <= 9)
                {
                    saveName = "Slot" + slot + ".storyworld";
                }

                customSavePath = Environment.ExpandEnvironmentVariables("%USERPROFILE%/AppData/LocalLow/" + Application.companyName + "/" + Application.productName + "/" + saveName);
            }
            else if (gameMode == GameModeType.EndlessMode)
            {
                string saveName = null;
                if (slot >= 0 && slot <= 9)
                {
                    saveName = "Slot" + slot + ".endlessworld";
                }

                if (saveName == null)
                {
                    return null;
                }

                customSavePath = Environment.ExpandEnvironmentVariables("%USERPROFILE%/AppData/LocalLow/" + Application.companyName + "/" + Application.productName + "/EndlessMode/" + saveName);
            }

            Debug.Log($"slot={slot}, name={customSavePath}");
            return customSavePath;
        }

        /// <summary>
        /// Reads device, OS, graphics-capability and sensor values from UnityEngine.SystemInfo into
        /// one multi-line text with dashed lines between groups; the caller caches the result
        /// rather than rebuilding it per report.
        /// </summary>
        private string GetSystemInfo()
        {
            string outString = "System Infos:\n----------------------------------------";

            // Detect hardware details
            outString += $"\nDevice Type: {SystemInfo.deviceType}";
            outString += "\nDevice Model: " + SystemInfo.deviceModel;
            outString += "\nDevice Name: " + SystemInfo.deviceName;
            outString += "\nDevice UID: " + SystemInfo.deviceUniqueIdentifier;

            outString += $"\nMemory Size: {SystemInfo.systemMemorySize}";

            outString += "\nProcessor Type: " + SystemInfo.processorType;
            outString += $"\nProcessor Count: {SystemInfo.processorCount}";
            outString += $"\nProcessor Frequency: {SystemInfo.processorFrequency}";

            outString += $"\nOS Family: {SystemInfo.operatingSystemFamily}";
            outString += "\nOS: " + SystemInfo.operatingSystem;

            // Detect graphics details
            outString += "\n----------------------------------------";
            outString += $"\nGraphics Device ID: {SystemInfo.graphicsDeviceID}";
            outString += "\nGraphics Device Name: " + SystemInfo.graphicsDeviceName;
            outString += "\nGraphics Device Vendor: " + SystemInfo.graphicsDeviceVendor;
            outString += $"\nGraphics Device Vendor ID: {SystemInfo.graphicsDeviceVendorID}";
            outString += "\nGraphics Device Version: " + SystemInfo.graphicsDeviceVersion;
            outString += $"\nGraphics Memory Size(M): {SystemInfo.graphicsMemorySize}";
            outString += $"\nGraphics Shader Level: {SystemInfo.graphicsShaderLevel}";

            outString += "\n----------------------------------------";
            outString += $"\nMax ComputeBuffer Inputs Domain: {SystemInfo.maxComputeBufferInputsDomain}";
            outString += $"\nMax ComputeBuffer Inputs Hull: {SystemInfo.maxComputeBufferInputsHull}";
            outString += $"\nMax ComputeBuffer Inputs Compute: {SystemInfo.maxComputeBufferInputsCompute}";
            outString += $"\nMax ComputeBuffer Inputs Geometry: {SystemInfo.maxComputeBufferInputsGeometry}";
            outString += $"\nMax ComputeBuffer Inputs Fragment: {SystemInfo.maxComputeBufferInputsFragment}";
            outString += $"\nMax ComputeBuffer Inputs Vertex: {SystemInfo.maxComputeBufferInputsVertex}";
            outString += $"\nMax Compute Workgroup Size: {SystemInfo.maxComputeWorkGroupSize}";
            outString += $"\nMax Compute Workgroup Size X: {SystemInfo.maxComputeWorkGroupSizeX}";
            outString += $"\nMax Compute Workgroup Size Y: {SystemInfo.maxComputeWorkGroupSizeY}";
            outString += $"\nMax Compute Workgroup Size Z: {SystemInfo.maxComputeWorkGroupSizeZ}";
            outString += $"\nMax Cubemap Size: {SystemInfo.maxCubemapSize}";
            outString += $"\nMax Texture Size: {SystemInfo.maxTextureSize}";

            outString += $"\nNPOTSupport: {SystemInfo.npotSupport}";
            outString += $"\nUses Reversed ZBuffer: {SystemInfo.usesReversedZBuffer}";
            outString += $"\nSupports Texture Wrap Mirror Once: {SystemInfo.supportsTextureWrapMirrorOnce}";
            outString += $"\nSupports Multisample Auto Resolve: {SystemInfo.supportsMultisampleAutoResolve}";
            outString += $"\nSupports Multisampled 2D Array Textures: {SystemInfo.supportsMultisampled2DArrayTextures}";
            outString += $"\nSupports Multisampled Textures: {SystemInfo.supportsMultisampledTextures}";
            outString += $"\nSupports Random Write Target Count: {SystemInfo.supportedRandomWriteTargetCount}";
            outString += $"\nSupports Separated Render Targets Blend: {SystemInfo.supportsSeparatedRenderTargetsBlend}";
            outString += $"\nSupported Render Target Count: {SystemInfo.supportedRenderTargetCount}";
            outString += $"\nSupports Sparse Textures: {SystemInfo.supportsSparseTextures}";
            outString += $"\nSupports 32bits Index Buffer: {SystemInfo.supports32bitsIndexBuffer}";
            outString += $"\nSupports Hardware Quad Topology: {SystemInfo.supportsHardwareQuadTopology}";
            outString += $"\nSupports Instancing: {SystemInfo.supportsInstancing}";
            outString += $"\nSupports Render Target Array Index From Vertex Shader: {SystemInfo.supportsRenderTargetArrayIndexFromVertexShader}";
            outString += $"\nSupports Tessellation Shaders: {SystemInfo.supportsTessellationShaders}";
            outString += $"\nSupports Geometry Shaders: {SystemInfo.supportsGeometryShaders}";
            outString += $"\nSupports Compute Shaders: {SystemInfo.supportsComputeShaders}";
            outString += $"\nhdrDisplaySupportFlags: {SystemInfo.hdrDisplaySupportFlags}";

            outString += $"\nSupports Store And Resolve Action: {SystemInfo.supportsStoreAndResolveAction}";
            outString += $"\nUses Load Store Actions: {SystemInfo.usesLoadStoreActions}";

            outString += $"\nSupports Mip Streaming: {SystemInfo.supportsMipStreaming}";
            outString += $"\nHas Mip Max Level: {SystemInfo.hasMipMaxLevel}";
            outString += $"\nConstant Buffer Offset Alignment: {SystemInfo.constantBufferOffsetAlignment}";
            outString += $"\nSupports SetConstantBuffer: {SystemInfo.supportsSetConstantBuffer}";

            outString += $"\nSupports RayTracing: {SystemInfo.supportsRayTracing}";
            outString += $"\nSupports Async GPU Readback: {SystemInfo.supportsAsyncGPUReadback}";
            outString += $"\nSupports GraphicsFence: {SystemInfo.supportsGraphicsFence}";
            outString += $"\nSupports GpuRecorder: {SystemInfo.supportsGpuRecorder}";
            outString += $"\nSupports AsyncCompute: {SystemInfo.supportsAsyncCompute}";
            outString += $"\nSupports Multiview: {SystemInfo.supportsMultiview}";
            outString += $"\nSupports ConservativeRaster: {SystemInfo.supportsConservativeRaster}";

            outString += $"\nCopyTexture Support: {SystemInfo.copyTextureSupport}";
            outString += $"\nSupports 2D Array Textures: {SystemInfo.supports2DArrayTextures}";
            outString += $"\nSupports CubeMap Array Textures: {SystemInfo.supportsCubemapArrayTextures}";
            outString += $"\nSupports 3D Textures: {SystemInfo.supports3DTextures}";
            outString += $"\nSupports Compressed 3D Textures: {SystemInfo.supportsCompressed3DTextures}";
            outString += $"\nSupports 3D Render Textures: {SystemInfo.supports3DRenderTextures}";

            outString += $"\nSupports Shadows: {SystemInfo.supportsShadows}";
            outString += $"\nSupports MotionVectors: {SystemInfo.supportsMotionVectors}";
            outString += $"\nSupports Raw Shadow Depth Sampling: {SystemInfo.supportsRawShadowDepthSampling}";

            outString += $"\nHas HiddenSurfaceRemoval On GPU: {SystemInfo.hasHiddenSurfaceRemovalOnGPU}";
            outString += $"\nHas DynamicUniformArrayIndexing In FragmentShaders: {SystemInfo.hasDynamicUniformArrayIndexingInFragmentShaders}";
            outString += $"\nGraphics UVStartsAtTop: {SystemInfo.graphicsUVStartsAtTop}";
            outString += $"\nGraphics Multi Threaded: {SystemInfo.graphicsMultiThreaded}";
            outString += $"\nRendering Threading Mode: {SystemInfo.renderingThreadingMode}";

            // Other
            outString += "\n----------------------------------------";
            outString += $"\nSupports Vibration: {SystemInfo.supportsVibration}";

            outString += $"\nSupports Audio: {SystemInfo.supportsAudio}";
            outString += $"\nSupports Location Service: {SystemInfo.supportsLocationService}";
            outString += $"\nSupports Gyroscope: {SystemInfo.supportsGyroscope}";
            outString += $"\nSupports Accelerometer: {SystemInfo.supportsAccelerometer}";

            return outString;
        }

        /// <summary>
        /// Each yield waits for a network routine to finish, and the order matters. Boards must be
        /// fetched before SetCurrentBoard can find currentBoard, and lists must be fetched before
        /// IsListCached can tell whether bugListName exists.
        /// </summary>
        public IEnumerator Start()
        {
            systemInfo = GetSystemInfo();

            // A session that is already connected is kept and setup is skipped, though systemInfo
            // above is still refreshed.
            if (trello != null && trello.IsConnected()) { Debug.Log("Connection with Trello server succesful"); yield break; }

            trello = new Trello(yourKey, yourToken);

            yield return trello.PopulateBoardsRoutine();

            trello.SetCurrentBoard(currentBoard);

            yield return trello.PopulateListsRoutine();

            if (!trello.IsListCached(bugListName))
            {
                var newList = trello.NewList(bugListName);
                yield return trello.UploadListRoutine(newList);
            }

            // Fetched again so that a list just uploaded is in the cache when NewCard later looks
            // up bugListName.
            yield return trello.PopulateListsRoutine();
        }

        /// <summary>
        /// The card goes first because every attachment call needs its id. Screenshots follow in
        /// list order, then the log copy when Player.log exists, then the system text, then the
        /// save file. A missing save only logs an error, and the routine still fires
        /// OnSendComplete.
        /// </summary>
        public IEnumerator SendReportRoutine(TrelloCard card, GameModeType gameMode, int saveSlot, List<Texture2D> screenshots)
        {
            // The upload is wrapped so its result can be read after the wait; that result is cast
            // to the card id string.
            CustomCoroutine cC = new CustomCoroutine(this, trello.UploadCardRoutine(card));
            yield return cC.coroutine;
            string cardID = (string)cC.result;
            int i = 0;
            foreach(Texture2D ss in screenshots)
            {
                // Incremented before use so names start at ScreenShot1.jpg; three textures give
                // ScreenShot1 to ScreenShot3.
                i += 1;
                yield return trello.SetUpAttachmentInCardRoutine(cardID, $"ScreenShot{i}.jpg", ss);
            }

            if(File.Exists(logPath))
            {
                // Overwrite is on so a copy left by an earlier report is replaced.
                File.Copy(logPath, logPathCopy, true);
                yield return trello.SetUpAttachmentInCardFromFileRoutine(cardID, $"player_log.txt", logPathCopy);
            }
            yield return trello.SetUpAttachmentInCardRoutine(cardID, $"systemInfo.txt", systemInfo);

            // save file
            string saveFile = getSaveFilePath(gameMode, saveSlot);

            // Uses the same path rule as IsSaveFileExists, so a slot that passed that check
            // resolves to the same file here.
            if (saveFile != null && File.Exists(saveFile))
            {
                // Attached under a fixed name, save.storyworld or save.endlessworld, whatever the
                // slot number was.
                string ext = gameMode == GameModeType.StoryMode ? ".storyworld" : ".endlessworld";
                string name = "save" + ext;
                yield return trello.SetUpAttachmentInCardFromFileRoutine(cardID, name, saveFile);
            }
            else
            {
                Debug.LogError("Can not find save file " + saveFile);
            }

            OnSendComplete?.Invoke();
            OnSendComplete = null;
        }

        /// <summary>
        /// Sets the object to setActive, waits timeInSeconds of scaled time, then sets the
        /// opposite, so passing false hides the object for a while and shows it again. Nothing runs
        /// until the enumerator is started as a coroutine.
        /// </summary>
        public IEnumerator SetActiveForSecondsRoutine(GameObject gameObject, float timeInSeconds, bool setActive = true)
        {
            gameObject.SetActive(setActive);
            yield return new WaitForSeconds(timeInSeconds);
            gameObject.SetActive(!setActive);
        }

        /// <summary>
        /// Adds version, game mode and email below the user's text, creates the card in bugListName
        /// and starts the upload. Example: description "Crash" in endless mode becomes "Crash", a
        /// blank line, "version: ...", "game mode: EndlessMode" and "Email: ...". The returned
        /// Coroutine lets a caller yield until the upload ends.
        /// </summary>
        public Coroutine SendReport(string title, string description, GameModeType gameMode, int saveSlot, List<Texture2D> screenshots, string email)
        {
            var desc = description;
            GameSetting gameSetting = SingletonData.GameSetting;
             // add game info
            desc += "\n\nversion: " + gameSetting._ver + "\n";
            desc += string.Format("\ngame mode: {0}\n", gameMode);

            desc += "\nEmail: " + email + "\n";

            var newCard = trello.NewCard(title, desc, bugListName, true);
            return StartCoroutine(SendReportRoutine(newCard, gameMode, saveSlot, screenshots));
        }

        /// <summary>
        /// Uses the same path rule as the upload, so false means no save would be attached; endless
        /// mode with slot -1 always gives false.
        /// </summary>
        public bool IsSaveFileExists(GameModeType gameMode, int saveSlot)
        {
            string saveFile = getSaveFilePath(gameMode, saveSlot);
            return saveFile != null && File.Exists(saveFile);
        }
    }
}
