/*
 * Shows one asset's thumbnail, preferring a cached copy in the app's temporary folder over a fresh
 * download. The constructor calls LoadImage, which checks the cached file's age against the
 * asset's UpdatedTime and then takes one of three paths. A stale or missing file triggers
 * LoadAsset and a subscription to LoadAssetHandlerEvent. A packaged "ms-appx" link is shown
 * directly, and a valid cached file is shown through an app data URI. LoadAssetHandler later runs
 * on the captured window's dispatcher, sets the image, hides the activity indicator and
 * unsubscribes.
 */
using PSXEditor;
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using PSExpressUtilityComponent;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using OzComponent;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;
namespace PSExpress.Controls
{
	public sealed partial class RevelAsset : UserControl
	{
		Window window;
		public OzComponent.OzAsset AssetInfo { get; set; }
		public StorageFile SelectedAssetFile { get; set; }

		public RevelAsset(OzAsset localAssetInfo)
		{
			this.InitializeComponent();
			this.AssetInfo = localAssetInfo;
			// Captured here so the handler can later marshal UI updates onto this window's
			// dispatcher.
			window = Window.Current;
			LoadImage();
		}
		public async void LoadImage()
		{
			string ozImageName = this.AssetInfo.AssetId + "_2xThumbnail.jpg";
			var ozImageFile = await ApplicationFileUtils.getStorageFileInStorageFolder(ApplicationData.Current.TemporaryFolder, ozImageName);
			if (ozImageFile != null)
			{
				DateTime partnerImageTime;
				// If UpdatedTime does not parse, the value stays at its minimum, so the cached
				// file is always kept.
				DateTime.TryParse(this.AssetInfo.UpdatedTime, out partnerImageTime);
				var properties = await ozImageFile.GetBasicPropertiesAsync();
				partnerImageTime = partnerImageTime.ToUniversalTime(); // Convert to UTC
				// For example, an asset updated after the file was last written has more ticks and
				// forces a new download.
				if (partnerImageTime.Ticks > properties.DateModified.UtcTicks)
				{
					ozImageFile = null; // Partner image has be updated hence downloading same again
				}
			}
			if (ozImageFile == null && this.AssetInfo.Link2XRendition != null && !this.AssetInfo.Link2XRendition.StartsWith("ms-appx"))
			{
				// If asset file is not present and valid.
				OzConnection.GetInstance().LoadAssetHandlerEvent += LoadAssetHandler;
				// The handler later accepts only paths ending in "_2xThumbnail.jpg", the same
				// pattern as the cache name built above.
				OzComponent.OzConnection.GetInstance().LoadAsset(this.AssetInfo.AssetId, this.AssetInfo.Link2XRendition, "2xThumbnail.jpg");
			}
			else if (ozImageFile == null && this.AssetInfo.Link2XRendition != null && this.AssetInfo.Link2XRendition.StartsWith("ms-appx"))
			{
				BitmapImage repImage = new BitmapImage();
				// The tick-based query makes every URI distinct, so an image previously decoded
				// for the same URI is not reused.
				repImage.UriSource = new Uri(this.AssetInfo.Link2XRendition + "?Cache=" + DateTime.Now.Ticks.ToString());
				repImage.CreateOptions = BitmapCreateOptions.DelayCreation;
				this.ozImage.Source = repImage;
				ozImageActivityIndicator.Visibility = Visibility.Collapsed;
			}
			else
			{
				// Also reached when there is no file and no link; then nothing is shown and the
				// activity indicator stays visible.
				this.SelectedAssetFile = ozImageFile;
				if (this.SelectedAssetFile != null)
				{
					BitmapImage repImage = new BitmapImage();
					// An image source reads the temporary folder through its app data URI, not a file path.
					repImage.UriSource = new Uri("ms-appdata:///temp/" + this.SelectedAssetFile.Name + "?Cache=" + DateTime.Now.Ticks.ToString());
					repImage.CreateOptions = BitmapCreateOptions.DelayCreation;
					this.ozImage.Source = repImage;
					ozImageActivityIndicator.Visibility = Visibility.Collapsed;
				}
			}
		}
		private async void LoadAssetHandler(string assetId, String assetPath)
		{
			// Events for other assets or renditions are ignored, and the handler stays subscribed
			// for the matching one.
			if (window != null && assetId == AssetInfo.AssetId && !(assetPath != null && !assetPath.EndsWith("_2xThumbnail.jpg"))) // Proceed if asset path is not present or its a 2xImage 
			{
				await window.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, delegate
				{
					// Unsubscribing after the first accepted event means repeated events for this
					// asset do not reset the image.
					OzConnection.GetInstance().LoadAssetHandlerEvent -= LoadAssetHandler;
					BitmapImage localImage = new BitmapImage();
					if (assetPath != null)
					{
						localImage.UriSource = new Uri("ms-appdata:///temp/" + Path.GetFileName(assetPath) + "?Cache=" + DateTime.Now.Ticks.ToString());
					}
					else
					{
						// A null path falls back to the packaged placeholder thumbnail.
						localImage.UriSource = new Uri("ms-appx:///Assets/Preview_thumb.png" + "?Cache=" + DateTime.Now.Ticks.ToString());
					}

					this.ozImage.Source = localImage;
					ozImageActivityIndicator.Visibility = Visibility.Collapsed;
				});
			}
		}
	}
}
