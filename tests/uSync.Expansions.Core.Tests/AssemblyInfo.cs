// the sites share process-wide state (the cached licence, the queue's lock), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
