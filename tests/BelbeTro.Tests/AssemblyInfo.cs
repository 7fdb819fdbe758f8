using Xunit;

// The game's statics (ScreenManager.colMan, Game1.audioManager) and its one window are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
