using System;
using System.Globalization;

namespace Cricket.Resources.Strings
{
	public static class Strings
	{
		/// <summary>
		/// The value written out and filled on the left to the given length, e.g. 7, 2 gives "07".
		/// A longer value is kept whole.
		/// </summary>
		public static string Pad(int value, int length, char padding = '0')
		{
			return value.ToString(CultureInfo.InvariantCulture).PadLeft(length, padding);
		}

		/// <summary>
		/// The text without leading and trailing white space, so names read from padded data
		/// compare equal.
		/// </summary>
		public static string Strip(string text)
		{
			return text.Trim();
		}

		/// <summary>
		/// Whole amounts with thousands separators, e.g. 1234567 gives "1,234,567".
		/// </summary>
		public static string FormatMoney(int amount)
		{
			return amount.ToString("#,0", CultureInfo.InvariantCulture);
		}
	}
}
