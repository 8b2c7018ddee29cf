/*
 * String page ids that can be passed to UIManager's open calls. Nothing here is checked, so each
 * value must match the page's registered name exactly. The same names are also written out as
 * literals in other code, such as "MainMenu", "Costumes" and "Setting", and those literals will
 * not follow a change made here.
 */
namespace Undying
{
    public class PageIds
    {
        /// <summary>
        /// These are the shared confirm, alert, info, toast and waiting pages; CommonInfoPage
        /// ("CommonInfo") and CommonInfoBox ("CommonInfoBox") at the end are separate ids.
        /// </summary>
        public const string CommonConfirmPage = "CommonConfirm";
        public const string CommonAlertPage = "CommonAlert";
        public const string CommonInfoPage = "CommonInfo";
        public const string CommonToastPage = "CommonToast";
        public const string CommonWaitingPage = "CommonWaiting";

        public const string MainMenuPage = "MainMenu";

        public const string SettingDialog = "Setting";

        public const string LoadSaveDialog = "LoadSave";

        public const string SaveDialog = "Save";
        public const string SaveConfirmDialog = "SaveConfirm";

        public const string SoundDialog = "Sound";

        public const string GraphicsDialog = "Graphics";

        public const string WhatsNewDialog = "WhatsNew";

        public const string LanguageDialog = "Language";

        public const string GammaAdjustPage = "GammaAdjust";

        public const string PausePage = "PausePage";
        /// <summary>
        /// Story and endless difficulty choice are two separate pages; "DifficulityChoose" is
        /// opened by name from MainMenuScreen.
        /// </summary>
        public const string DifficulityChoosePage = "DifficulityChoose";
        public const string DifficulityChooseEndlessPage = "DifficulityChooseEndless";
        public const string RandomCodySkillDialog = "RandomCodySkill";
        public const string LoadSaveChapterSelectPage = "LoadSaveChapterSelect";

        public const string KeySettingPage = "KeySetting";

        public const string ControllerBindingPage = "ControllerBinding";

        public const string CreditPage = "Credit";

        public const string DLCSettingPage = "DLCSetting";

        public const string RGBSettingPage = "RGBSetting";

        public const string BugReportPage = "BugReport";

        public const string BugPainterPage = "BugPainter";

        public const string EndlessRecordPage = "EndlessRecord";

        public const string EndlessRecordUnSavedPage = "EndlessRecordUnSaved";

        public const string RoadMapPage = "RoadMap";

        public const string CostumesPage = "Costumes";

        public const string InputBox = "InputBox";

        public const string TwitchDropPage = "TwitchDropPage";

        public const string CostumeExchangePage = "CostumeExchangePage";

        /// <summary>
        /// The constant name and its value differ here ("CommentWallPage"), so search by the value
        /// when tracing where this page is opened.
        /// </summary>
        public const string CommentWall = "CommentWallPage";

        public const string CommonInfoBox = "CommonInfoBox";
    }
}
