/*
 * Holds one upper-case label, EXTERNAL SOURCE, as a static string field.
 */
using System;
using sydeLor.Model.Allergies;

namespace sydeLor
{
	public partial class Keys
	{
		public static class Sources
		{
			public static String ExternalSource = "EXTERNAL SOURCE";
		}
	}
}
