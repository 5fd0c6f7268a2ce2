// The app has one container and one data folder per process, as the tests' TestApp does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
