/*
 * Scoped status messages on a shared static stack: construction pushes and shows a message, and
 * disposal pops it and everything pushed after it, then clears the status.
 */
using System;
using System.Collections.Generic;

namespace NORVOTRO.Services.Status {
	public class StatusMessage : IDisposable
	{
		private static Stack<StatusMessage> _statuses = new Stack<StatusMessage>();
		private bool _isDisposed = false;

		public StatusMessage( string message ) {
			_statuses.Push( this );
			StatusService.Status( message );
		}

		public void Dispose() {
			// Already popped by an older message's disposal, so there is nothing left to clear.
			if( _isDisposed ) return;

			while( _statuses.Count != 0 ) {
				var top = _statuses.Pop();
				if( top == this ) break;

				//intentionally not using the Status(null) mechanism; we are implicitly invalidating the status with the top one
				top._isDisposed = true;
			}

			_isDisposed = true;
			StatusService.Status(null);
		}
	}
}
