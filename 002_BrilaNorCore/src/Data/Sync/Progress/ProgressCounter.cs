/*
 * Reports fractional progress for a batch of items, tagged with a step number. Each static helper
 * counts the input and builds a counter that forwards count/target to IncrementProgressAction. It
 * then runs the given work with that counter, and its finally block reports 1.0 for the step, so
 * the step ends complete even if the work throws or never increments.
 */
namespace BrilaNor.Core.Data.Sync.Progress {
    public class ProgressCounter {
        private readonly int targetCount;
        private readonly Action<float> action;

        private int count = 0;

        public static async Task ExecuteWithCounterAsync<TIn>(int step, IEnumerable<TIn> values, Func<IEnumerable<TIn>, ProgressCounter, Task> f, IProgressCounterDelegate d) {
            try {
                var counter = new ProgressCounter(values.Count(), p => d?.IncrementProgressAction?.Invoke(step, p));
                await f(values, counter);
            } finally {
                d?.IncrementProgressAction?.Invoke(step, 1.0);
            }
        }

        public static async Task<TResult> ExecuteWithCounterAsync<TIn, TResult>(int step, IEnumerable<TIn> values, Func<IEnumerable<TIn>, ProgressCounter, Task<TResult>> f, IProgressCounterDelegate d) {
            try {
                var counter = new ProgressCounter(values.Count(), p => d?.IncrementProgressAction?.Invoke(step, p));
                return await f(values, counter);
            } finally {
                d?.IncrementProgressAction?.Invoke(step, 1.0);
            }
        }


        public ProgressCounter(int targetCount, Action<float> action) {
            this.targetCount = targetCount;
            this.action = action;
        }

        public void Increment(int amount = 1) {
            count += amount;
            // A zero target skips reporting, which avoids dividing by zero. For example, a target
            // of 4 after 3 increments reports 0.75, and counting past the target gives values
            // above 1.
            if (targetCount != 0) {
                action?.Invoke((float)count / targetCount);
            }
        }
    }
}
