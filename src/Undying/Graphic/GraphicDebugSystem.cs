/*
 * Draws an on-screen debug panel, only while enableDebug is set, that lists the loaded lightmaps
 * by the names of their color textures and shows how many baked light probes exist. OnDrawGUI
 * paints an empty box at rect as a background and lays both sections out in the same rect, so rect
 * sets the panel's position and size.
 */
using Undying.GameSystem;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Undying.Graphic
{
    [CreateAssetMenu(menuName = "Undying/Systems/GraphicDebugSystem")]
    public class GraphicDebugSystem : GameSystemBase
    {
        [SerializeField]
        private bool enableDebug;

        /// <summary>
        /// Screen-space GUI rect in pixels: by default x 500, y 100, 300 wide and 600 tall.
        /// </summary>
        [SerializeField]
        private Rect rect = new Rect(500, 100, 300, 600);

        private System.Collections.Generic.List<string> lightmaps;

        protected override void OnLoad()
        {
        }

        protected override void OnDrawGUI()
        {
            if ( enableDebug )
            {
                GUI.Box(rect, string.Empty);
                GUILayout.BeginArea(rect);
                DrawLightampsInfo();
                DrawLightProbesInfo();

                GUILayout.EndArea();
            }
        }

        private void DrawLightampsInfo()
        {
            LightmapData[] lightmapDatas = LightmapSettings.lightmaps;
            GUILayout.Label($"Lightmap数量:{lightmapDatas.Length}");
            for ( int i = 0 ; i < lightmapDatas.Length ; i++ )
            {
                GUILayout.Label(lightmapDatas[ i ].lightmapColor.name);
            }
        }

        private void DrawLightProbesInfo()
        {
            var lightProbe = LightmapSettings.lightProbes;
            // When no light probe data is set, the panel shows a message instead of a count.
            if ( lightProbe != null )
            {
                SphericalHarmonicsL2[] sphericalHarmonicsL2S = lightProbe.bakedProbes;
                GUILayout.Label($"烘焙的LightProbes数量:{sphericalHarmonicsL2S.Length}");
            }
            else
            {
                GUILayout.Label("未发现烘焙的LightProbes");
            }
        }
    }
}
