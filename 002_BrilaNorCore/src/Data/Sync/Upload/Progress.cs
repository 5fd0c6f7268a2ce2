/*
 * Tracks upload progress per uploader and merges the segments into one fraction. Each Progress
 * calls its callback on every increment, and ProgressGroup gives out segments wired to its
 * OnProgress. OnProgress sums counts and expected counts across all segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.Data.Sync.Upload;

public class Progress
{
    private readonly Action<Progress> onProgress;

    public Progress(Action<Progress> onProgress)
    {
        this.onProgress = onProgress;
    }

    public int Count { get; private set; }
    /// <summary>
    /// Uploaders set this in Prepare, before any increments.
    /// </summary>
    public int ExpectedCount { get; set; }

    public void Increment(int c = 1)
    {
        Count += c;
        onProgress?.Invoke(this);
    }
}

public class ProgressGroup
{
    private readonly Action<double> onChanged;
    private readonly List<Progress> segments = [];

    public ProgressGroup(Action<double> onChanged)
    {
        this.onChanged = onChanged;
    }
    
    /// <summary>
    /// With segments at 3/10 and 5/10, this reports 8/20 = 0.4. When every expected count is zero,
    /// nothing is reported, which avoids dividing by zero.
    /// </summary>
    private void OnProgress(Progress progress)
    {
        if (onChanged == null)
        {
            return;   
        }
        
        var count = segments.Select(p => p.Count).Sum();
        var expectedCount = segments.Select(p => p.ExpectedCount).Sum();
        if (expectedCount != 0)
        {
            onChanged((double)count / expectedCount);
        }
    }

    public Progress AddSegment()
    {
        var segment = new Progress(OnProgress);
        segments.Add(segment);
        return segment;
    }
}
