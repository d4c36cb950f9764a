// The game and the engine stand-in keep their state in statics, as Unity's scripts do: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
