// Singletons (device SDKs) and WinForms dialogs are shared: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
