using Xunit.Abstractions;

// The app has one container and one data folder per process, as the tests' TestApp does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("BrilaNor.Tests.Support.FirstRunFirst", "BrilaNor.Tests")]

namespace BrilaNor.Tests.Support;

/// <summary>
/// J42's rule holds once per process: its test runs before any other opens a route list.
/// </summary>
public class FirstRunFirst : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => !c.DisplayName.Contains("DeveloperMessageTests"));
}
