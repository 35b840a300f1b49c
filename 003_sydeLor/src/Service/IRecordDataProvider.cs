/*
 * Reads the patient's own records of one kind (allergies, medications, problems) for a
 * reconciliation section: all at once, all as stubs handed on through the caller's context and
 * filled afterwards, or one by its entry number. A provider that holds calls in progress is
 * also IDisposable (RpmsProblemFactory disposes it through TryDispose).
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace sydeLor.Service
{
    public interface IRecordDataProvider<T>
    {
        IEnumerable<T> RetrieveAll(DetailsMode detailsMode);

        void RetrieveAllAsync(SynchronizationContext context, Action<IList<T>> stubsRetrieved, Action completed = null);

        T RetrieveOne(string ien, DetailsMode detailsMode);
    }

	public enum DetailsMode
	{
		Sync,
		Async
	}

	public enum RpcStrategy
	{
		Background = 0,
		Synchronous,
		Asynchronous
	}

    /// <summary>How the problem provider reads: one record at a time, or the whole list in one call.</summary>
    public enum DataSegmentationMode
    {
        Incremental,
        Monolithic
    }
}
