/*
 * Shows a plot page that tells the player where one location lies relative to a reference
 * location, and records that knowledge once the page is taken. GetPlotInfo translates contentTerm
 * and fills in placeholders from GameLocationService, using locationId and referenceLocationId.
 * Each placeholder is filled only when its flag is set in informationType. The result is a single
 * PlotPage. OnTaken first runs the base logic, which marks the note as taken and hides the object.
 * It then stores the information flags for locationId and, when plotId is set, marks the plot as
 * read and adds a notebook note if the plot's config asks for one.
 */
using SF;
using Undying.World;
using UnityEngine;

namespace Undying
{
    public class LocationInformationPlotBehaviour : PlotBehaviourBase
    {
        [SerializeField] private string plotId;
        [SerializeField] private LocationInformationType informationType;

        [SerializeField] private string plotTitleTerm;
        [SerializeField] private string contentTerm;
        [SerializeField] private string noteTitleTerm;
        [SerializeField] private string explainTerm;
        [SerializeField] private Sprite photo;
        
        [SerializeField] private string locationId;
        
        //通过locationId 对比的目标位置的信息
        [SerializeField] private string referenceLocationId;

        public override PlotInfo GetPlotInfo()
        {
            string content = LanguageService.GetTranslation(contentTerm);

            // informationType is a flag set, so Direction and Distance are tested separately and
            // both placeholders can be replaced in the same text.
            if ((informationType & LocationInformationType.Direction) != 0)
            {
                content = content.Replace("{dir}", LanguageService.GetTranslationForDirection(Undying.Service.GameLocationService.GetLocationDirectionInformation(locationId,referenceLocationId) ));
            }

            if ((informationType & LocationInformationType.Distance) != 0)
            {
                // The distance value is joined as text with a literal km suffix, so the unit is
                // not translated.
                content = content.Replace("{dis}", Undying.Service.GameLocationService.GetLocationDistanceInformation(locationId,referenceLocationId) + "km");
            }

            return new PlotInfo() {pages = new PlotPage[]
            {
                new()
                {
                    // pt_note and title receive the raw terms, while text and pt_explain hold text
                    // that has already been translated here.
                    pt_note = plotTitleTerm,
                    text = content,
                    title = noteTitleTerm,
                    pt_explain = LanguageService.GetTranslation(explainTerm),
                    pageType = photo != null ? PlotInfoType.PictureOnly : PlotInfoType.ArabicWord,
                    picture = photo,
                }
            }};
        }

        public override void OnTaken()
        {
            base.OnTaken();
            Undying.Service.GameLocationService.AddInformation(locationId, informationType);

            // An empty or null plotId skips both read tracking and the notebook entry; the
            // location information above is still recorded.
            if (!string.IsNullOrEmpty(plotId))
            {
                GameWorldBase.Instance.readPlot.Add(plotId);
                if (GetPlotConfig(plotId).sendNote)
                {
                    NoteBookSystem.Instance.AddNewNote(plotId, plotId, false, false);
                }
            }
        }
    }

}
