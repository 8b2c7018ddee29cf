/*
 * Data passed to the plot display: a PlotInfo holds ordered pages, and each PlotPage carries a
 * layout type, an optional picture, body text and title strings.
 */
using SF;
using UnityEngine;

namespace Undying
{
    public class PlotInfo
    {
        public PlotPage[] pages;
    }

    public class PlotPage
    {
        public PlotInfoType pageType;
        public Sprite picture;

        public string text;

        /// <summary>
        /// 剧本名
        /// </summary>
        public string pt_note;

        /// <summary>
        /// 剧本说明
        /// </summary>
        public string pt_explain;

        public string title;
    }
}
