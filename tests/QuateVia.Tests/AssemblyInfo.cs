using Xunit;

// The Unity stand-in's engine (objects, frame loop, Time, PlayerPrefs) is one global state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
