using Xunit;

// The parts keep process-wide state (XPO defaults, settings, NLog, environment variables such as TMPDIR,
// WCF hosts on fixed ports), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
