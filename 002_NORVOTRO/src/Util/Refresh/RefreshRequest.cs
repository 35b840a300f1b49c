/*
 * Describes one data refresh: the object type, operation and IEN it targets and the event that
 * raised it. Internal requests come from the public constructor, and FromExternal parses external
 * ones from an event name and a delimited stub. Equals and GetHashCode let requests be compared or
 * deduplicated by value.
 */
namespace NORVOTRO.Util.Refresh
{
	public class RefreshRequest
	{
		public ObjectType TargetType { get; set; }
		public Operation OperationType { get; set; }
		public long IEN { get; set; }
		public bool SourceIsExternal { get; set; } //there are two routes
		public string EventType { get; set; }
		public string EventStub { get; set; } //when external, we get name:stub

		public RefreshRequest( ObjectType objectType, Operation operationType, long ien, string eventName)
		{
			TargetType = objectType;
			OperationType = operationType;
			IEN = ien;
			EventType = eventName;

			SourceIsExternal = false; //this is an internal request
		}

		private RefreshRequest() { }

		/// <summary>
		/// Takes the object type from RefreshManager by event name, the operation from the stub's
		/// third piece and the IEN from its first piece, passing 1 and -1 as the ToLongDef
		/// defaults.
		/// </summary>
		public static RefreshRequest FromExternal(string eventType, string eventStub)
		{
			var type = RefreshManager.GetObjectType(eventType);
			var op = (Operation)StringExtensions.ToLongDef(eventStub.Piece(3), 1);
			var ien = StringExtensions.ToLongDef(eventStub.Piece(1), -1);

            var instance = new RefreshRequest { SourceIsExternal = true, EventType = eventType, EventStub = eventStub, TargetType = type, IEN = ien, OperationType = op };

            return instance;
		}

		public override bool Equals(object obj)
		{
            var r = (obj as RefreshRequest);
			if (r != null)
			{
				// Two requests are equal only when all six properties match, so the same target
				// raised by different events stays distinct.
				var sourceTypeEquals = this.IEN == r.IEN && this.TargetType == r.TargetType	&& this.OperationType == r.OperationType && this.SourceIsExternal == r.SourceIsExternal;
				var eventEquals = this.EventType == r.EventType && this.EventStub == r.EventStub;
				return sourceTypeEquals && eventEquals;
			}

			return false;
		}

		public override string ToString()
		{
			return $"{TargetType} {OperationType} - EventType: '{EventType}', EventStub: '{EventStub}', IEN: {IEN}, SourceIsExternal: {SourceIsExternal}";
		}

        public override int GetHashCode()
        {
            var hashCode = -1689159667;
            // Equal requests share both event strings, so they always take the same branch and get
            // the same hash; when either string is null, the target fields are hashed instead.
            if ((EventType == null) || (EventStub == null))
            {
                hashCode = (hashCode * -1521134295) + this.TargetType.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.OperationType.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.IEN.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.SourceIsExternal.GetHashCode();
            }
            else
            {
                hashCode = (hashCode * -1521134295) + EventType.GetHashCode();
                hashCode = (hashCode * -1521134295) + EventStub.GetHashCode();
            }
            return hashCode;
        }
    }
}
