using Xunit;

// WinForms under Mono and the one stand-in clock on port 9997 are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
