/*
 * Chooses the problem-record data provider for a segmentation mode. Incremental and Monolithic
 * each get a new provider instance on every call, and any other mode throws.
 */
using sydeLor.Service.ProblemSupport;
using sydeLor.ViewModel.Problems;
using System;

namespace sydeLor.Service
{
    /// <summary>
    /// Factory to retrieve alternate data providers based on the approach.
    /// </summary>
    public static class DataProviderFactory
    {
        public static IRecordDataProvider<RpmsProblemRecord> ForProblems(DataSegmentationMode retrievalMode)
        {
            switch (retrievalMode)
            {
                case DataSegmentationMode.Incremental:
                    return new RpmsProblemDataProviderIncremental();

                case DataSegmentationMode.Monolithic:
                    return new RpmsProblemDataProviderMonolithic();

                default:
                    // This also catches enum values cast from integers that match no named mode.
                    throw new NotImplementedException($"Unrecognized retrieval mode: '{retrievalMode}'");
            }

        }

    }
}
