namespace Undying
{
    /// <summary>
    /// What a view signal asks of a view: show or hide, animated or at once.
    /// </summary>
    public enum ShowHideExecute
    {
        Show,
        Hide,
        InstantShow,
        InstantHide,
    }

    /// <summary>
    /// A signal to the views of a category and name, sent on the event bus as "UIViewSignal".
    /// </summary>
    public class UIViewSignalData
    {
        public readonly string viewCategory;
        public readonly string viewName;
        public readonly ShowHideExecute execute;

        public UIViewSignalData(string viewCategory, string viewName, ShowHideExecute execute)
        {
            this.viewCategory = viewCategory;
            this.viewName = viewName;
            this.execute = execute;
        }
    }
}
