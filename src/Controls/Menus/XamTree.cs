using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Infragistics.Controls.Primitives;
using Infragistics.Windows.Helpers;


namespace Infragistics.Controls.Menus
{
    #region CheckBoxMode

    /// <summary>
    /// Manual and Auto are the two checkbox modes.
    /// </summary>
    public enum CheckBoxMode
    {
        Manual, Auto
    }

    #endregion CheckBoxMode
    #region DragAction

    /// <summary>
    /// The action a drag performs. Invalid is the first member, so it is the default value.
    /// </summary>
    public enum DragAction
    {
        Invalid, Move, Copy
    }

    #endregion DragAction
    #region DropPosition

    /// <summary>
    /// Where a dropped item goes relative to the target item: before it, after it, or onto it.
    /// </summary>
    public enum DropPosition
    {
        DropBefore, DropAfter, DropOnto
    }

    #endregion DropPosition
    #region ItemSelectionType

    public enum ItemSelectionType
    {
        Single,
        Extended,
        None
    }

    #endregion // ItemSelectionType
}
