/*
 * The tests share static state (the sound gate, the ticker and the stand-ins), so they run one at
 * a time.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]
