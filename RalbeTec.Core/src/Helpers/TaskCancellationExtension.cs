/*
 * Extension on CancellationToken that throws OperationCanceledException once cancellation is
 * requested, and otherwise returns quietly.
 */
using System.Threading;

namespace RalbeTec.Core.Helpers
{
    public static class TaskCancellationExtension
    {
        public static void ThrowIfTaskCancellationRequested(this CancellationToken token)
        {
            if (token.IsCancellationRequested)
                token.ThrowIfCancellationRequested();
        }
    }
}
