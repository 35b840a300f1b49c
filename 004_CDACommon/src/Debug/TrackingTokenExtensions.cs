/*
 * Adds comments to a token's point and returns the same token for chaining; both overloads do
 * nothing when the token is null, as Track returns outside debug sessions.
 */
namespace CDACommon.Debug
{
    public static class TrackingTokenExtensions
    {
        public static PerformanceTrack.TrackingToken Comment(this PerformanceTrack.TrackingToken me, string comment)
        {
            if (me != null) me.Point.Comments.Add(comment);
            return me;
        }
        public static PerformanceTrack.TrackingToken Comment(this PerformanceTrack.TrackingToken me, params string[] comments)
        {
            if (me != null) me.Point.Comments.AddRange(comments);
            return me;
        }
    }
}
