// Stand-in for the Windows Runtime host: thread pool timers over System.Threading, and the machine's
// maker and model, read from the firmware tables the Linux kernel exposes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Windows.Foundation;

namespace Windows.System.Threading
{
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    public sealed class ThreadPoolTimer
    {
        private Timer timer;

        private ThreadPoolTimer() { }

        public static ThreadPoolTimer CreatePeriodicTimer(TimerElapsedHandler handler, TimeSpan period)
        {
            var poolTimer = new ThreadPoolTimer();
            poolTimer.timer = new Timer(_ => handler(poolTimer), null, period, period);
            return poolTimer;
        }

        public void Cancel() { timer.Dispose(); }
    }
}

namespace Windows.Devices.Enumeration.Pnp
{
    public enum PnpObjectType { Unknown, DeviceInterface, DeviceContainer, Device, DeviceInterfaceClass }

    public sealed class PnpObject
    {
        private static readonly Dictionary<string, string> firmwareFiles = new Dictionary<string, string>
        {
            { "System.Devices.Manufacturer", "sys_vendor" },
            { "System.Devices.ModelName", "product_name" },
            { "System.ItemNameDisplay", "product_name" },
        };

        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        /// <summary>The one device container here is the machine itself; unknown properties are left out.</summary>
        public static IAsyncOperation<PnpObject> CreateFromIdAsync(PnpObjectType type, string id, IEnumerable<string> requestedProperties)
        {
            // Unlike Windows, which finds the object by type and id, this stub ignores both and
            // reads the machine's firmware; a property with no existing firmware file, unknown
            // ones included, gets the machine name.
            var properties = new Dictionary<string, object>();
            foreach (string name in requestedProperties)
            {
                string file = firmwareFiles.TryGetValue(name, out string fileName) ? Path.Combine("/sys/class/dmi/id", fileName) : null;
                properties[name] = file != null && File.Exists(file) ? File.ReadAllText(file).Trim() : Environment.MachineName;
            }
            return Operation.Run(() => new PnpObject { Properties = properties });
        }
    }
}
