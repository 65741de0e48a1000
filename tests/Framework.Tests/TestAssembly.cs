using Xunit;

// The framework's services are hosted on fixed ports of the test App.config, and several test
// classes start and stop them: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
