// Stand-in for the WinRT async interfaces and the bridge that awaits them
// (System.Runtime.WindowsRuntime): each operation wraps a framework Task.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncInfo
    {
        void Cancel();
    }

    public interface IAsyncAction : IAsyncInfo
    {
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    internal static class AsyncInfo
    {
        internal static IAsyncOperation<TResult> Run<TResult>(Func<CancellationToken, Task<TResult>> taskProvider)
        {
            return new TaskAsyncInfo<TResult>(taskProvider);
        }

        internal static IAsyncAction Run(Func<CancellationToken, Task> taskProvider)
        {
            return new TaskAsyncInfo<bool>(async token => { await taskProvider(token); return true; });
        }
    }

    internal interface ITaskAsyncInfo<TResult>
    {
        Task<TResult> Task { get; }
    }

    internal sealed class TaskAsyncInfo<TResult> : IAsyncOperation<TResult>, IAsyncAction, ITaskAsyncInfo<TResult>
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        internal TaskAsyncInfo(Func<CancellationToken, Task<TResult>> taskProvider)
        {
            Task = taskProvider(cancellation.Token);
        }

        public Task<TResult> Task { get; }

        public void Cancel()
        {
            cancellation.Cancel();
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            // Only operations made by AsyncInfo.Run in this stub work here; any other
            // IAsyncOperation throws InvalidCastException, unlike the library, which wraps any
            // operation.
            return ((ITaskAsyncInfo<TResult>)source).Task;
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            cancellationToken.Register(source.Cancel);
            return source.AsTask();
        }

        public static Task AsTask(this IAsyncAction source)
        {
            // Likewise, any IAsyncAction not made by AsyncInfo.Run throws InvalidCastException
            // here.
            return ((TaskAsyncInfo<bool>)source).Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return source.AsTask().GetAwaiter();
        }
    }
}
