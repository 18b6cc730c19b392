using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSExpress.Tests
{
    /// <summary>Gives the test run a data folder of its own and reads what the host prints.</summary>
    internal static class TestHost
    {
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            Environment.SetEnvironmentVariable("PSEXPRESS_DATA", Path.Combine(Path.GetTempPath(), "psexpress-tests-" + Guid.NewGuid().ToString("N")));
        }

        internal static string Printed(Action action)
        {
            TextWriter original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(original); }
            return output.ToString();
        }

        internal static bool Eventually(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(15)) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
