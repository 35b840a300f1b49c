using System.Collections.Generic;

namespace sydeLor.Model
{
	/// <summary>
	/// Agents are shared per identifier in a process-wide cache; instances are only created by the
	/// four-argument Get.
	/// </summary>
	public class CausativeAgent
	{
		private static readonly object LockObj = new object();
		private static readonly Dictionary<string, CausativeAgent> Cache = new Dictionary<string, CausativeAgent>();

		public string IEN { get; private set; }
		public string Text { get; private set; }
		public string TargetGlobal { get; private set; }
		public string VAClassID { get; private set; }

		public static CausativeAgent Get(string ien)
		{
			lock (LockObj)
			{
				CausativeAgent found;
				if (Cache.TryGetValue(ien, out found))
					return found;
				return null;
			}
		}

		public static CausativeAgent Get(string ien, string text, string targetGlobal, string vaClassID)
		{
			var agent = Get(ien);

			if (agent == null)
			{
				lock (LockObj)
				{
					// Rechecked under the lock because another thread may have added this
					// identifier since the earlier lookup. The first stored agent wins, and later
					// argument values are ignored.
					if (!Cache.ContainsKey(ien))
					{
						agent = new CausativeAgent
						{
							IEN = ien,
							Text = text,
							TargetGlobal = targetGlobal,
							VAClassID = vaClassID
						};

						Cache.Add(ien, agent);
					}
					else
					{
						agent = Cache[ien];
					}
				}
			}

			return agent;
		}

		private CausativeAgent() { }
	}
}
