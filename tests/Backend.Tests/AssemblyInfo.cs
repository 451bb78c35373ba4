// The ExtensionDirectory, ConfigurationRoot and EventHookManager are process-wide statics that all
// tests share, so the tests run one after the other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
