/*
 * Runs an async action on added values one at a time and keeps only the newest pending value. Each
 * dequeue takes the last queued item and discards the rest. The running flag is read and cleared
 * under the same lock on the list, so a value added while the worker is finishing still starts a
 * new worker.
 */
namespace BrilaNor.Core.Utils;

public class SaveQueue<T>
{
    private Task? worker;
    private bool running;
    private readonly List<T> queue;
    private readonly Func<T, Task> asyncAction;

    public SaveQueue(Func<T, Task> asyncAction)
    {
        queue = new List<T>();
        this.asyncAction = asyncAction;
    }

    private bool TryDequeue(out T value)
    {
        lock (queue)
        {
            if (queue.Any())
            {
                value = queue.Last();
                queue.Clear();
                return true;
            }

            running = false;
            value = default;
            return false;
        }
    }

    public void Add(T value)
    {
        lock (queue)
        {
            queue.Add(value);
            if (running)
                return;
            running = true;
        }
        worker = DoWork();
    }

    private async Task DoWork()
    {
        try
        {
            while (TryDequeue(out var value))
                await asyncAction.Invoke(value);
        }
        catch
        {
            // Resetting the flag lets the next Add start a fresh worker after a failure. The
            // rethrown exception faults the worker task.
            lock (queue)
                running = false;
            throw;
        }
    }
}
