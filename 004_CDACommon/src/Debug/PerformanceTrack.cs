/*
 * Records nested timing trees for each thread, but only while a debug session is active. Track
 * names the point after the calling method and the thread, finds or creates a PerformanceTrack in
 * that thread's dictionary, and opens a TrackingToken whose PerformancePoint nests under the
 * track's active point. Disposing the token stops that point and moves the active point back to
 * its parent. Stopping the root closes the track. Each thread's dictionary is also kept in one
 * shared static list, so GetFinishedTracks can collect closed tracks from every thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace CDACommon.Debug
{
	public class PerformanceTrack
	{
        public string Title
        {
            get; private set;
        }
        public PerformancePoint RootPoint
        {
            get; private set;
        }
        private PerformancePoint ActivePoint
        {
            get; set;
        }
        /// <summary>
        /// UTC ticks taken when the private constructor runs; it stays 0 on instances built with
        /// the serialization constructor.
        /// </summary>
        public long StartTime { get; private set; }

        /// <summary>
        /// Set once the root point stops; after that OpenToken refuses new points, and Track moves
        /// the track aside under a numbered key.
        /// </summary>
        private bool IsClosed = false;

        private const string DefaultTrack = "DEFAULT";

        /// <summary>
        /// All trackings created on all threads (should be cleared as they are extracted using GetFinishedTracks method
        /// This is also used so that trackings are not garbage collected when they left a thread's scope but are still used
        /// </summary>
        private static readonly List<Dictionary<string, PerformanceTrack>> AllThreadTracks = new List<Dictionary<string, PerformanceTrack>>();
        
        //Performance trackings
        [ThreadStatic]
        private static Dictionary<string, PerformanceTrack> _tracks = null;

        /// <summary>
        /// Per thread performance tracking
        /// </summary>
        private static Dictionary<string, PerformanceTrack> Tracks
        {
            get
            {
                // _tracks is ThreadStatic, so each thread builds its own dictionary on first use
                // and registers it once in AllThreadTracks under that list's lock; later calls on
                // the same thread return the cached one.
                if(_tracks == null)
                {
                    var newTracks = new Dictionary<string, PerformanceTrack>();
                    //Add to list of all tracks - so that it won't be garbage collected upon tracking object's thread's end.
                    lock (AllThreadTracks)
                    {
                        AllThreadTracks.Add(newTracks);
                    }
                    _tracks = newTracks;
                }
                return _tracks;
            }
        }

        private PerformanceTrack(string trackId)
        {
            Title = trackId;
            StartTime = DateTime.UtcNow.Ticks;
        }

        [Obsolete("For serialization purposes only")]
        public PerformanceTrack()
        {
            //Required
        }

        /// <summary>
        /// Normal tracking creation method; get tracking from this method and dispose it when code has finished executing (or put into a using statement to do so automatically)
        /// Note several tokens can be opened on the same track provided their scopes are nested (as the case would be when using using statements)
        /// </summary>
        /// <param name="trackId">The identifier of tracking group in which this should be created</param>
        public static TrackingToken Track(string trackId = DefaultTrack)
        {
            if (!DebugUtil.IsDebugSession) return null;
            // StackFrame(1) skips this method and yields its caller, whose declaring type and name
            // become the point's location.
            var method = new StackFrame(1).GetMethod();
            string thread = System.Threading.Thread.CurrentThread.Name;
            // Unnamed threads fall back to the managed thread id, so a call with the default id on
            // thread 7 uses the key "DEFAULT (7)".
            if (string.IsNullOrEmpty(thread)) thread = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString();
            return Track(method.DeclaringType.FullName + "." + method.Name, trackId + " (" + thread + ")");
        }

        private static TrackingToken Track(string location, string trackId)
        {
            PerformanceTrack track = null;
            lock (Tracks)
            {
            if(!Tracks.TryGetValue(trackId, out track)) {
                track = new PerformanceTrack(trackId);
                Tracks.Add(trackId, track);
            }
            else
            {
                // If "DEFAULT (7)" is closed and "DEFAULT (7)_1" already exists, idNum reaches 2.
                // The closed track is re-keyed and retitled "DEFAULT (7)_2", and a fresh track
                // takes the original key.
                if(track.IsClosed)
                {//If a trace exists but is closed - new trace named with _# postfix will be created
                    //Find a free id number
                    int idNum = 1;
                    while (Tracks.Keys.Any(x => x == string.Format("{0}_{1}", trackId, idNum))) idNum++;
                    //Create a record of the old(completed) track in format "id_#" where # is the unique number identifier
                    track.Title = string.Format("{0}_{1}", trackId, idNum);
                    //Remove previous closed record of that track (old one)
                    Tracks.Remove(trackId);
                    //Add old closed track with new name
                    Tracks.Add(track.Title, track);
                    //Open new track under same id
                    track = new PerformanceTrack(trackId);
                    Tracks.Add(trackId, track);
                }
            }
            }
            var result = track.OpenToken(location);

            return result;
        }


        /// <summary>
        /// The token constructor parents the new point on the current ActivePoint, and the new
        /// point then becomes active; the first point ever opened becomes the root.
        /// </summary>
        private TrackingToken OpenToken(string location)
        {
            if (IsClosed) throw new InvalidOperationException("Cannot open a new point--the track is closed.");
            var result = new TrackingToken(this, location);
            ActivePoint = result.Point;
            if (RootPoint == null) RootPoint = result.Point;
            return result;
        }

        /// <summary>
        /// ActivePoint reverts to the stopped point's parent, so tokens must be disposed in reverse
        /// order of opening for later points to nest correctly. Stopping the root closes the track,
        /// and its Stop call also stops any inner points still open.
        /// </summary>
        private void StopPoint(TrackingToken token)
        {
            token.Point.Stop();
            ActivePoint = token.Point.Parent;
            if (token.Point == RootPoint) IsClosed = true;
        }

        public class TrackingToken : IDisposable
        {
            private PerformanceTrack _parent;


            public string Location { get; private set; }
            public Guid ID
            {
                get;
            }
            public PerformancePoint Point
            {
                get;
            }

            public TrackingToken(PerformanceTrack parent, string location, string comment = null)
            {
                _parent = parent;
                Location = location;
                ID = Guid.NewGuid();
                // Capturing parent.ActivePoint here is what places the new point under the
                // innermost open token.
                Point = new PerformancePoint(parent.ActivePoint, location, comment);
            }

            [Obsolete("For serialization purposes only")]
            public TrackingToken()
            {
                //Required for serialization
            }

            public void Dispose()
            {
                _parent.StopPoint(this);
            }
        }

		/// <summary>
		/// One timed node; the constructor adds it to its parent's ChildPoints, so the whole tree
		/// can be walked down from RootPoint.
		/// </summary>
		public class PerformancePoint
		{
            public PerformancePoint Parent;

            public bool IsOpen
            {
                get
                {
                    // A point counts as open until Stop records a nonzero tick value.
                    return StopTime == 0;
                }
            }
			public List<PerformancePoint> ChildPoints { get; } = new List<PerformancePoint>();

			public List<string> Comments { get; } = new List<string>();

			public PerformancePoint(PerformancePoint parent, string location, params string[] comments)
			{
				Parent = parent;
				Location = location;
				// Null comments are dropped, so the token's default null comment adds nothing.
				Comments.AddRange(comments.Where(x => x != null));
				StartTime = DateTime.UtcNow.Ticks;
                if (parent != null) parent.ChildPoints.Add(this);
            }

            [Obsolete("For serialization purposes only")]
            public PerformancePoint()
            {
                //Required for serialization
            }

            public string Location
            {
                get;
            }

            public long StartTime
            {
                get;
            }

            public long StopTime
            {
                get; private set;
            }

            public void Stop()
            {
                // Only the first call records a time and cascades to the children; repeat calls
                // keep the earlier stop time.
                if (StopTime != 0) return;
                StopTime = DateTime.UtcNow.Ticks;
                foreach (var child in ChildPoints) child.Stop();
            }
		}

		/// <summary>
		/// Returns closed tracks from every thread, including renamed "_#" ones, under the
		/// AllThreadTracks lock. With clearCompleted they are also removed, so the next call does
		/// not return them again; open tracks stay in place.
		/// </summary>
		public static List<PerformanceTrack> GetFinishedTracks(bool clearCompleted = true)
		{
			var result = new List<PerformanceTrack>();
			lock (AllThreadTracks)
			{
				foreach (var tracks in AllThreadTracks)
				{
					lock (tracks)
					{
						foreach (var track in tracks.Values.Where(x => x.IsClosed))
							result.Add(track);
						if (clearCompleted) 
							ClearCompleted(tracks);
					}
				}
			}
			return result;
		}

		private static void ClearCompleted(Dictionary<string, PerformanceTrack> tracks)
		{
			lock (tracks)
			{
				// Keys are copied to an array first because removing entries from a Dictionary
				// while enumerating it throws.
				var completeKeys = 
					tracks
					.AsEnumerable()
					.Where(x => x.Value.IsClosed)
					.Select(x => x.Key).ToArray();
				foreach (var key in completeKeys)
				{
					tracks.Remove(key);
				}
			}
		}
	}
}
