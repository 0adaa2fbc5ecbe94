// Stand-in for the Windows Runtime's Windows.Foundation async types: only the members that
// Obvaza.Bluetooth calls. The real metadata is not available off Windows.
using System;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3
    }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncInfo
    {
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    /// <summary>
    /// Runs its work on the thread pool; a handler set after completion is called at once.
    /// </summary>
    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> mTask;
        private AsyncOperationCompletedHandler<TResult> mCompleted;

        public AsyncOperation(Func<TResult> work)
        {
            mTask = Task.Run(work);
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return mCompleted; }
            set
            {
                mCompleted = value;
                mTask.ContinueWith(t => value(this, Status));
            }
        }

        public AsyncStatus Status
        {
            get
            {
                if (mTask.IsCanceled) return AsyncStatus.Canceled;
                if (mTask.IsFaulted) return AsyncStatus.Error;
                return mTask.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;
            }
        }

        public Exception ErrorCode
        {
            get { return mTask.Exception?.InnerException; }
        }

        public TResult GetResults()
        {
            return mTask.Result;
        }
    }
}
