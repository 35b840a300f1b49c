/*
 * A string list whose entries are numbered parameter lines built by Add.
 */
using System.Collections.Generic;
using System.Globalization;

namespace NORVOTRO.Templates {
	/// <seealso cref="List{T}" />
	public class WPList : List<string>
	{
		private const string SUBSCRIPT_DELIMITER = "\x01";
		public new void Add(string data){
			// The position is Count plus one, taken before adding, so the third Add stores "3,0",
			// the delimiter, then the data.
			base.Add((Count + 1) + ",0" + SUBSCRIPT_DELIMITER + data);
		}

		public void Add(int data) => Add(data.ToString());

		public void Add(double data) => Add(data.ToString(CultureInfo.InvariantCulture));

		public string[] GetAsParamList() => base.ToArray();
	}
}
