// The app under test keeps process-wide statics (MAUI's current application, its database controllers),
// so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
