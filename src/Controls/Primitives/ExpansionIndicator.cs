using System.Windows;
using System.Windows.Controls.Primitives;

namespace Infragistics.Controls.Primitives
{
    #region ExpansionIndicator

    /// <summary>
    /// The toggle that expands and collapses a tree item. Its glyph follows
    /// <see cref="IndicatorVisibility"/> while the indicator keeps its room, so that items without
    /// children line up with their siblings.
    /// </summary>
    public class ExpansionIndicator : ToggleButton
    {
        #region Constructor

        static ExpansionIndicator()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpansionIndicator), new FrameworkPropertyMetadata(typeof(ExpansionIndicator)));
        }

        #endregion // Constructor

        #region IndicatorVisibility

        /// <summary>
        /// Gets/sets the visibility of the glyph; the indicator takes clicks only while it is Visible.
        /// </summary>
        public Visibility IndicatorVisibility
        {
            get { return (Visibility)this.GetValue(IndicatorVisibilityProperty); }
            set { this.SetValue(IndicatorVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ExpansionIndicator.IndicatorVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IndicatorVisibilityProperty = DependencyProperty.Register(
            "IndicatorVisibility",
            typeof(Visibility),
            typeof(ExpansionIndicator),
            new PropertyMetadata(Visibility.Collapsed));

        #endregion // IndicatorVisibility
    }

    #endregion // ExpansionIndicator
}
