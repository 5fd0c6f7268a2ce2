/*
 * Two progress callbacks: set a value with a flag, or increment by an amount at a step.
 */
using System;

namespace BrilaNor.Core.Data.Sync.Progress
{
    public interface IProgressCounterDelegate
    {
        Action<double, bool>? ProgressUpdateAction { get; set; }
        Action<int, double>? IncrementProgressAction { get; set; }
    }
}
