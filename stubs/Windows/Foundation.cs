// Stand-in for the Windows Runtime host: the async types and the projection helpers that turn them
// into tasks and back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public struct Rect
    {
        /// <summary>
        /// A negative width or height is kept here, unlike the projected Rect, which throws
        /// ArgumentException for it.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
    }

    public interface IAsyncAction
    {
        Task AsTask();
    }

    /// <summary>
    /// Only AsTask is offered here, and as an instance member. The host's interface has Status,
    /// Completed and GetResults, and gets AsTask as an extension.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();
    }

    /// <summary>Runs work at once and hands back its result, or its failure as a faulted operation.</summary>
    internal static class Operation
    {
        internal static IAsyncOperation<TResult> Run<TResult>(Func<TResult> work)
        {
            try { return Task.FromResult(work()).AsAsyncOperation(); }
            catch (Exception e) { return Task.FromException<TResult>(e).AsAsyncOperation(); }
        }

        internal static IAsyncAction Run(Action work)
        {
            try { work(); return Task.CompletedTask.AsAsyncAction(); }
            catch (Exception e) { return Task.FromException(e).AsAsyncAction(); }
        }
    }

    internal sealed class AsyncAction : IAsyncAction
    {
        private readonly Task _task;
        internal AsyncAction(Task task) { _task = task; }
        public Task AsTask() { return _task; }
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> _task;
        internal AsyncOperation(Task<TResult> task) { _task = task; }
        public Task<TResult> AsTask() { return _task; }
    }
}

namespace Windows.Foundation.Metadata
{
    // Windows Runtime metadata the component's declarations carry; nothing reads them here.
    [AttributeUsage(AttributeTargets.All)]
    public sealed class GuidAttribute : Attribute
    {
        public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class VersionAttribute : Attribute
    {
        public VersionAttribute(uint version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(uint version) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StaticAttribute : Attribute
    {
        public StaticAttribute(Type type, uint version) { }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExclusiveToAttribute : Attribute
    {
        public ExclusiveToAttribute(Type typeName) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OverloadAttribute : Attribute
    {
        public OverloadAttribute(string method) { }
    }
}

namespace Windows.Foundation.Collections
{
    public interface IPropertySet : IDictionary<string, object>
    {
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source) { return new AsyncOperation<TResult>(source); }
        public static IAsyncAction AsAsyncAction(this Task source) { return new AsyncAction(source); }
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) { return source.AsTask().GetAwaiter(); }
        public static TaskAwaiter GetAwaiter(this IAsyncAction source) { return source.AsTask().GetAwaiter(); }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public struct EventRegistrationToken
    {
        internal long Value;
    }

    /// <summary>The handlers of one Windows Runtime event, each under the token it was added with.</summary>
    public sealed class EventRegistrationTokenTable<T> where T : class
    {
        private readonly Dictionary<long, T> handlers = new Dictionary<long, T>();
        private long nextToken;

        public static EventRegistrationTokenTable<T> GetOrCreateEventRegistrationTokenTable(ref EventRegistrationTokenTable<T> refEventTable)
        {
            System.Threading.Interlocked.CompareExchange(ref refEventTable, new EventRegistrationTokenTable<T>(), null);
            return refEventTable;
        }

        /// <summary>All handlers as one delegate, null when there are none.</summary>
        public T InvocationList
        {
            get { lock (handlers) return (T)(object)Delegate.Combine(handlers.Values.Cast<Delegate>().ToArray()); }
        }

        public EventRegistrationToken AddEventHandler(T handler)
        {
            lock (handlers)
            {
                var token = new EventRegistrationToken { Value = ++nextToken };
                if (handler != null) handlers[token.Value] = handler;
                return token;
            }
        }

        public void RemoveEventHandler(T handler)
        {
            lock (handlers)
            {
                foreach (var pair in handlers.Where(p => p.Value.Equals(handler)).Take(1).ToList())
                    handlers.Remove(pair.Key);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ReadOnlyArrayAttribute : Attribute
    {
    }
}
