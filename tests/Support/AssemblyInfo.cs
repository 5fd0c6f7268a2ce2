using Xunit.Abstractions;

// The app has one container and one data folder per process, as the tests' TestApp does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("BrilaNor.Tests.Support.FirstRunFirst", "BrilaNor.Tests")]

namespace BrilaNor.Tests.Support;

/// <summary>
/// Two rules hold once per process: the developer message's test runs before any other opens a route list, and the
/// demo mode, once on, stays on, so its test runs last.
/// </summary>
public class FirstRunFirst : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName.Contains("DeveloperMessageTests") ? 0 : c.DisplayName.Contains("DemoModeTests") ? 2 : 1);
}
