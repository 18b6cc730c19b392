// Stand-in for the Windows Runtime host: what the editor uses besides the rest of the host. The save
// picker prints a prompt and takes the next input line as the path to save to (an empty line cancels).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.Storage.Pickers
{
    public sealed class FileSavePicker
    {
        public PickerLocationId SuggestedStartLocation { get; set; }
        public string SuggestedFileName { get; set; }
        public IDictionary<string, IList<string>> FileTypeChoices { get; } = new Dictionary<string, IList<string>>();

        /// <summary>The file the next input line names, created empty as the picker does; null for an empty line.</summary>
        public IAsyncOperation<StorageFile> PickSaveFileAsync()
        {
            return Pick().AsAsyncOperation();
        }

        private async Task<StorageFile> Pick()
        {
            string path = await Windows.UI.Xaml.Host.ReadLine("save " + SuggestedFileName + " as (" + string.Join(" ", FileTypeChoices.Values.SelectMany(v => v)) + "):");
            if (string.IsNullOrEmpty(path)) return null;
            path = Path.GetFullPath(path);
            File.WriteAllBytes(path, new byte[0]);
            return new StorageFile(path);
        }
    }
}
