// The stand-in sound device is shared by the whole process: test classes run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
