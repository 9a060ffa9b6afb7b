/*
 * Lets a caller stop waiting on a task when a token is cancelled, while making sure that task's
 * later failure is still consumed. WaitAsyncObservingAbandoned wraps Task.WaitAsync and, only on
 * cancellation, calls ObserveFaults. ObserveFaults attaches a continuation that reads the task's
 * exception if it ever faults.
 */
namespace Dalrotix.Common.Extensions;

/// <summary>
/// Extension methods for observing or deliberately abandoning unfinished tasks.
/// </summary>
public static class TaskAbandonmentExtensions
{
    /// <summary>
    /// Waits for <paramref name="task"/> with cancellation, and <b>observes any exception the task
    /// later throws</b> if the wait is abandoned.
    /// </summary>
    /// <typeparam name="T">The task's result type.</typeparam>
    /// <param name="task">The task to wait on.</param>
    /// <param name="cancellationToken">Token that cancels the <i>wait</i> only - the task keeps running.</param>
    /// <remarks>
    /// <para>
    /// When the wait is cancelled, <see cref="ObserveFaults"/> is attached to the original task, so
    /// an exception it throws later is not reported as an unobserved task exception.
    /// </para>
    /// <para>
    /// The original task is <b>not cancelled</b> - the caller still owns it and may await it later.
    /// </para>
    /// <para>
    /// On a clean completion the continuation is never attached.
    /// </para>
    /// </remarks>
    /// <returns>The task's result, or throws <see cref="OperationCanceledException"/> on cancellation.</returns>
    public static async Task<T> WaitAsyncObservingAbandoned<T>(
        this Task<T> task,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));

        try
        {
            // ConfigureAwait(false) keeps the await off the caller's synchronization context. A
            // result or fault from the task itself passes straight through.
            return await task.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Abandoned: observe whatever the task later throws. ObserveFaults attaches a
            // continuation that only fires when the task faults. The original task runs to
            // completion on its own.
            task.ObserveFaults();
            // This catch also runs when the task itself ends cancelled, since awaiting it throws
            // the same exception type. The attached continuation then never fires, because the
            // task did not fault. The bare throw keeps the original stack trace.
            throw;
        }
    }

    /// <summary>
    /// Observes any exception a task later throws so it is not reported as an unobserved task exception.
    /// </summary>
    /// <param name="task">The task whose eventual exception should be consumed.</param>
    /// <remarks>
    /// Attaches a faults-only continuation that reads <see cref="Task.Exception"/>. Does not
    /// synchronously examine the task's current exception state, and does not fire for tasks that
    /// complete successfully.
    /// </remarks>
    public static void ObserveFaults(this Task task)
    {
        ArgumentNullException.ThrowIfNull(task, nameof(task));

        // Reading t.Exception marks the fault as observed. If the task never faults, the
        // continuation ends cancelled, which raises no unobserved exception, and
        // TaskScheduler.Default keeps it off the caller's scheduler.
        task.ContinueWith(
            static t => t.Exception,
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted,
            TaskScheduler.Default);
    }
}
