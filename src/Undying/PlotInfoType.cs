namespace Undying
{
    /// <summary>
    /// What a plot page shows: picture and text, only the picture, or only the text.
    /// </summary>
    public enum PlotInfoType
    {
        All,
        OnlyPhoto,
        PictureOnly = OnlyPhoto,
        OnlyTxt,
        ArabicWord = OnlyTxt
    }
}
