using Xunit;

// WinForms under Mono keeps its state per thread: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
