using Xunit;

// The program's state (Program.Log, Config, DevicesList) and the stand-ins' files are process-wide,
// so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
