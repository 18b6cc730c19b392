// Stand-in for the Windows Runtime host: the async types and the projection helpers that turn them
// into tasks and back.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncAction
    {
        Task AsTask();
    }

    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();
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
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ReadOnlyArrayAttribute : Attribute
    {
    }
}
