// SettingProvider is one static that every container reads: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
