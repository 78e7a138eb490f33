namespace ZenreVio.Classes
{
    /// <summary>
    /// How AdjustGridRowsHeight sizes a grid's rows: MiniView keeps the tiles at the grid's row
    /// height, RowHeightAndFont also fits the font into it, FullView lets rows follow their
    /// content.
    /// </summary>
    public enum GridRowsHeightOptions
    {
        RowHeightAndFont,
        MiniView,
        FullView
    }
}
