/*
 * Tile user control whose title and icon path are dependency properties, so XAML can set or bind
 * them.
 */
using Windows.UI.Xaml;

namespace PSExpress.Controls
{
    /// <summary>
    /// A start-page tile: its title and icon, as the snapped view's tile has them.
    /// </summary>
    public sealed partial class MainTileView
    {
        /// <summary>
        /// Both properties default to an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty TileTitleProperty =
            DependencyProperty.Register("TileTitle", typeof(string), typeof(MainTileView), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TileIconImagePathProperty =
            DependencyProperty.Register("TileIconImagePath", typeof(string), typeof(MainTileView), new PropertyMetadata(string.Empty));

        public string TileTitle
        {
            get { return (string)this.GetValue(TileTitleProperty); }
            set { this.SetValue(TileTitleProperty, value); }
        }

        public string TileIconImagePath
        {
            get { return (string)this.GetValue(TileIconImagePathProperty); }
            set { this.SetValue(TileIconImagePathProperty, value); }
        }

        public MainTileView()
        {
            // Set before InitializeComponent, so bindings in the loaded XAML resolve against this
            // control's own TileTitle and TileIconImagePath.
            this.DataContext = this;
            this.InitializeComponent();
        }
    }
}
