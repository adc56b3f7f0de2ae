/*
 * Case-insensitive ordinal substring test as a string extension; an empty needle always matches.
 */
using System;

namespace CaldaNo.Helpers.Extensions 
{
	public static class StringExtensions
	{
		public static bool ContainsWithoutCase(this string haystack, string needle)
		{

			return haystack.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
