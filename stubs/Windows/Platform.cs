// Stand-in for the Windows Runtime host: the settings charm, file picker, camera, launcher and store.
// The picker and the camera print a prompt and read a file path from the input lines (an empty line
// cancels); the launcher prints what it would open; the store answers unpaid: no licence is active,
// and a purchase request activates none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Popups;

namespace Windows.Storage
{
    public interface IStorageItem
    {
        string Name { get; }
        string Path { get; }
    }

    public sealed partial class StorageFile : IStorageItem
    {
    }
}

namespace Windows.Foundation
{
    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace Windows.UI.Popups
{
    public delegate void UICommandInvokedHandler(IUICommand command);

    public class UICommand : IUICommand
    {
        public UICommand(string label) { Label = label; }
        public UICommand(string label, UICommandInvokedHandler action) : this(label) { Invoked = action; }
        public string Label { get; set; }
        public UICommandInvokedHandler Invoked { get; set; }
    }
}

namespace Windows.UI.ApplicationSettings
{
    public sealed class SettingsCommand : UICommand
    {
        public SettingsCommand(object settingsCommandId, string label, UICommandInvokedHandler handler) : base(label, handler) { Id = settingsCommandId; }
        public object Id { get; set; }
    }

    public sealed class SettingsPaneCommandsRequest
    {
        public IList<SettingsCommand> ApplicationCommands { get; } = new List<SettingsCommand>();
    }

    public sealed class SettingsPaneCommandsRequestedEventArgs
    {
        public SettingsPaneCommandsRequest Request { get; } = new SettingsPaneCommandsRequest();
    }

    /// <summary>The settings charm: each opening asks the app for its commands; the input line names one.</summary>
    public sealed class SettingsPane
    {
        private static readonly SettingsPane current = new SettingsPane();

        public event TypedEventHandler<SettingsPane, SettingsPaneCommandsRequestedEventArgs> CommandsRequested;

        public static SettingsPane GetForCurrentView() { return current; }

        public static void Show() { Console.WriteLine("settings: " + string.Join(" | ", current.Commands().Select(c => c.Label))); }

        private IList<SettingsCommand> Commands()
        {
            var args = new SettingsPaneCommandsRequestedEventArgs();
            CommandsRequested?.Invoke(this, args);
            return args.Request.ApplicationCommands;
        }

        internal void Invoke(string label)
        {
            SettingsCommand command = Commands().FirstOrDefault(c => c.Label == label);
            if (command == null) Console.WriteLine("no setting " + label);
            else command.Invoked(command);
        }
    }
}

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Pickers
{
    public enum PickerViewMode { List, Thumbnail }
    public enum PickerLocationId { DocumentsLibrary, ComputerFolder, Desktop, Downloads, HomeGroup, MusicLibrary, PicturesLibrary, VideosLibrary }

    public sealed class FileOpenPicker
    {
        public PickerViewMode ViewMode { get; set; }
        public PickerLocationId SuggestedStartLocation { get; set; }
        public string CommitButtonText { get; set; }
        public IList<string> FileTypeFilter { get; } = new List<string>();

        public IAsyncOperation<StorageFile> PickSingleFileAsync()
        {
            // The typed path is checked only for existence, not against FileTypeFilter, which
            // appears only in the prompt; the host's picker offers only files of the listed types.
            return Picked.File("pick a file (" + string.Join(" ", FileTypeFilter) + "):").AsAsyncOperation();
        }
    }

    internal static class Picked
    {
        /// <summary>The file whose path the next input line names; null for an empty line or no such file.</summary>
        internal static async Task<StorageFile> File(string question)
        {
            string path = await Windows.UI.Xaml.Host.ReadLine(question);
            return string.IsNullOrEmpty(path) || !global::System.IO.File.Exists(path) ? null : await StorageFile.GetFileFromPathAsync(global::System.IO.Path.GetFullPath(path));
        }
    }
}

namespace Windows.Media.Capture
{
    public enum CameraCaptureUIMode { PhotoOrVideo, Photo, Video }

    public sealed class CameraCaptureUIPhotoCaptureSettings
    {
        public bool AllowCropping { get; set; }
    }

    /// <summary>The camera: the photo it takes is the file the next input line names.</summary>
    public sealed class CameraCaptureUI
    {
        public CameraCaptureUIPhotoCaptureSettings PhotoSettings { get; } = new CameraCaptureUIPhotoCaptureSettings();

        public IAsyncOperation<StorageFile> CaptureFileAsync(CameraCaptureUIMode mode)
        {
            // The mode and PhotoSettings are ignored and the named file is returned as it is, with
            // no cropping, whereas the host opens the camera and can let the user crop.
            return Windows.Storage.Pickers.Picked.File("camera: photo file:").AsAsyncOperation();
        }
    }
}

namespace Windows.System
{
    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            // Nothing is opened and the result is always true, whereas the host's result says
            // whether the launch succeeded.
            Console.WriteLine("launch: " + uri);
            return Task.FromResult(true).AsAsyncOperation();
        }
    }
}

namespace Windows.ApplicationModel.Store
{
    public sealed class ProductLicense
    {
        public bool IsActive { get; internal set; }
    }

    public sealed class LicenseInformation
    {
        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses { get; } = new Dictionary<string, ProductLicense>();
    }

    public sealed class ListingInformation
    {
    }

    /// <summary>The store, unpaid: no licence is active and a purchase request activates none.</summary>
    public static class CurrentApp
    {
        public static LicenseInformation LicenseInformation { get; } = new LicenseInformation();

        public static IAsyncOperation<ListingInformation> LoadListingInformationAsync()
        {
            return Task.FromResult(new ListingInformation()).AsAsyncOperation();
        }

        public static IAsyncOperation<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            Console.WriteLine("store: purchase of " + productId + " not made");
            // The receipt is an empty string even when includeReceipt is true, whereas the host
            // then returns the receipt XML.
            return Task.FromResult("").AsAsyncOperation();
        }
    }
}
