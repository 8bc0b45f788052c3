using Xunit;

// WinForms and the static kernel are shared by all tests: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
