/*
 * Tile for the snapped main view with two bindable string properties, a title and an icon image
 * path. Both are registered as dependency properties defaulting to an empty string, so unset
 * values read as "" rather than null. The constructor makes the control its own data context, so
 * bindings in its markup resolve against these properties.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;

namespace PSExpress.Controls
{
    public sealed partial class SnappedMainTileView
    {
        public static readonly DependencyProperty TileTitleProperty =
       DependencyProperty.Register(
        "TileTitle",
        typeof(string),
        typeof(SnappedMainTileView),
       new PropertyMetadata(string.Empty));

        public string TileTitle
        {
            get
            {
                return (string)this.GetValue(TileTitleProperty);
            }
            set
            {
                this.SetValue(TileTitleProperty, value);
            }
        }

        public static readonly DependencyProperty TileIconImagePathProperty =
      DependencyProperty.Register(
       "TileIconImagePath",
       typeof(string),
       typeof(SnappedMainTileView),
      new PropertyMetadata(string.Empty));

        public string TileIconImagePath
        {
            get
            {
                return (string)this.GetValue(TileIconImagePathProperty);
            }
            set
            {
                this.SetValue(TileIconImagePathProperty, value);
            }
        }

        public SnappedMainTileView()
        {
            // Set before InitializeComponent, so the markup's bindings target this instance.
            this.DataContext = this;
            this.InitializeComponent();
        }
    }
}
