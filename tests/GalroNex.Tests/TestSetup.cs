using Xunit;

// Windows Forms under Mono runs on one X connection: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
