/*
 * Turns caret-delimited service-level records into EMLevelOfService objects, one per record after
 * the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NORVOTRO.Model;

namespace NORVOTRO.Repository {
	public class EMFactory
	{
		public List<EMLevelOfService> GetLevelsOfService( IEnumerable<string> records ) {
			var levels = new List<EMLevelOfService>();
			// The first record is always skipped, so input holding only that record yields an
			// empty list.
			foreach( var data in records.Skip( 1 ) ) levels.Add( _build( data ) );

			return levels;
		}

		private EMLevelOfService _build( string record ) {
			// Fields used: 0 Ien, 1 Selectability, 3 Level, 4 Type, 6 Code; fields 2 and 5 are
			// ignored, and fewer than seven fields throws.
			var fields = record.Split( '^' );
			if( fields.Length < 7 )
				throw new InvalidOperationException( $"Could not parse E&M record: not enough columns in input data '{record}'" );

			var Code = fields[ 6 ];
			var Selectability = fields[ 1 ];
			var Level = fields[ 3 ];
			var Type = fields[ 4 ];
			var Ien = fields[ 0 ];

			return new EMLevelOfService( Code, Selectability, Level, Type, Ien );
		}
	}
}
