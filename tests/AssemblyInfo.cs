// The game keeps its managers in statics, as Unity's singletons do: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
