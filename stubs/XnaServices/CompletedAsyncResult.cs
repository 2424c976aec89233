// Stands in for the asynchronous results of the XNA 4.0 services MonoGame lacks (Net and Storage):
// every operation here finishes at once, so its result is already completed.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        private static readonly WaitHandle signalled = new ManualResetEvent(true);

        /// <summary>
        /// Runs the callback at once, as the operation has already finished.
        /// </summary>
        public CompletedAsyncResult(object result, AsyncCallback callback, object asyncState)
        {
            Result = result;
            AsyncState = asyncState;
            if (callback != null)
                callback(this);
        }

        public object Result { get; private set; }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return signalled; }
        }

        public bool CompletedSynchronously
        {
            get { return true; }
        }

        public bool IsCompleted
        {
            get { return true; }
        }
    }
}
