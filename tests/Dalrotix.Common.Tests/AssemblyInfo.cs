// Several tests set environment variables, the console or the process-wide SQL cache: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
