namespace Infragistics
{
    #region ExtendedVisibility

    /// <summary>
    /// The visibilities of an item's checkbox: Hidden keeps its room, Collapsed gives it up.
    /// </summary>
    public enum ExtendedVisibility
    {
        Visible, Hidden, Collapsed
    }

    #endregion // ExtendedVisibility
}
