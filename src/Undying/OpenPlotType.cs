namespace Undying
{
    /// <summary>
    /// Why the plot dialog opens: a plot item just taken, or a page read again from the notebook.
    /// </summary>
    public enum OpenPlotType
    {
        TakeIt,
        Story = TakeIt,
        Page,
        PlotDialogRead = Page
    }
}
