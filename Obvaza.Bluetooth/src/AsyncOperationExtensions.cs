/*
 * Adapts a Windows Runtime IAsyncOperation to an awaitable Task by completing a
 * TaskCompletionSource from the operation's Completed event.
 */
using System.Threading.Tasks;
using Windows.Foundation;

namespace Obvaza.Bluetooth
{
    public static class AsyncOperationExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> operation)
        {
            var tcs = new TaskCompletionSource<TResult>();
            operation.Completed += (IAsyncOperation<TResult> _, AsyncStatus status) =>
            {
                // Completed yields the results, Error faults the task with ErrorCode, and Canceled
                // cancels it; any other status leaves the task pending.
                switch (operation.Status)
                {
                    case AsyncStatus.Completed:
                        tcs.TrySetResult(operation.GetResults());
                        break;
                    case AsyncStatus.Error:
                        tcs.TrySetException(operation.ErrorCode);
                        break;
                    case AsyncStatus.Canceled:
                        tcs.SetCanceled();
                        break;
                }
            };

            return tcs.Task;
        }
    }
}
