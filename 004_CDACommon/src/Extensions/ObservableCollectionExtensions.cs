/*
 * Adds items to an ObservableCollection one at a time, raising one change notification per item,
 * and builds a new observable collection from any sequence.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;

#endregion

namespace CDACommon.Extensions
{
	public static class ObservableCollectionExtensions
	{
		public static void AddRange<T>(this ObservableCollection<T> me, IEnumerable<T> other)
		{
			foreach (var item in other) me.Add(item);
		}

		public static ObservableCollection<T> AsObservable<T>(this IEnumerable<T> me)
		{
			var result = new ObservableCollection<T>();
			result.AddRange(me);
			return result;
		}
	}
}
