// The tests change process-wide state (environment folders, the app's static events), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
