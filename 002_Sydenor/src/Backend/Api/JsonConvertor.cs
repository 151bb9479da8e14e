/*
 * Reads typed values from dictionaries of parsed JSON, keyed by string. The Get methods return the
 * caller's default when the dictionary is null, the key is missing or the value is null; parse
 * errors from Convert are thrown. The Nullable methods also return null for an empty string or the
 * text "null". All number formatting and parsing uses the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Api
{
	public static class JsonConvertor
	{
		public static string Format(object value)
		{
			// Invariant culture keeps 1.5 as "1.5" under any locale.
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public static string FormatArray<T>(IEnumerable<T> values)
		{
			if (values == null)
			{
				return null;
			}

			// Values are not quoted: [1, 2] gives "[1,2]" and ["a", "b"] gives "[a,b]". An empty
			// sequence gives "[]".
			var valuesString = string.Join(",", values.Select(v => Format(v)));
			return "[" + valuesString + "]";
		}

		public static object GetValue(IDictionary<string, object> json, string key)
		{
			if (json == null)
			{
				return null;
			}
			return json.TryGetValue(key, out var value) ? value : null;
		}

		public static IDictionary<string, object> GetJsonObject(IDictionary<string, object> json, string key)
		{
			return GetValue(json, key) as IDictionary<string, object>;
		}

		/// <summary>
		/// Returns null when the value is missing or is not an IList&lt;object&gt;.
		/// </summary>
		public static IList<object> GetJsonArray(this IDictionary<string, object> json, string key)
		{
			return GetValue(json, key) as IList<object>;
		}

		public static string GetString(IDictionary<string, object> json, string key, string defVal = null)
		{
			// Any non-null value is converted with ToString, so the number 5 becomes "5".
			return GetParsedValue(json, key, v => v.ToString(), defVal);
		}

		public static int ParseInt(object value)
		{
			// Convert.ToInt32 rounds a double to the nearest even number (2.5 gives 2), throws
			// FormatException for the string "2.5" and OverflowException for values out of range.
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public static int GetInt(IDictionary<string, object> json, string key, int defVal = 0)
		{
			return GetParsedValue(json, key, ParseInt, defVal);
		}

		public static int? GetIntNullable(IDictionary<string, object> json, string key)
		{
			return ConvertToNullable(json, key, ParseInt);
		}

		public static long ParseLong(object value)
		{
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}

		public static long GetLong(IDictionary<string, object> json, string key, long defVal = 0L)
		{
			return GetParsedValue(json, key, ParseLong, defVal);
		}

		public static ulong ParseUnsignedLong(object value)
		{
			return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
		}

		public static ulong GetUnsignedLong(IDictionary<string, object> json, string key, ulong defVal = 0ul)
		{
			return GetParsedValue(json, key, ParseUnsignedLong, defVal);
		}

		public static double ParseDouble(object value)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public static double GetDouble(this IDictionary<string, object> json, string key, double defVal = 0d)
		{
			return GetParsedValue(json, key, ParseDouble, defVal);
		}

		public static double? GetDoubleNullable(IDictionary<string, object> json, string key)
		{
			return ConvertToNullable(json, key, ParseDouble);
		}

		public static float ParseFloat(object value)
		{
			return Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		public static float GetFloat(IDictionary<string, object> json, string key, float defVal = 0f)
		{
			return GetParsedValue(json, key, ParseFloat, defVal);
		}

		public static float? GetFloatNullable(IDictionary<string, object> json, string key)
		{
			return ConvertToNullable(json, key, ParseFloat);
		}

		public static bool ParseBool(object value)
		{
			// Accepts the strings "true" and "false" in any case; any non-zero number gives true.
			return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		public static bool GetBool(IDictionary<string, object> json, string key, bool defVal = false)
		{
			return GetParsedValue(json, key, ParseBool, defVal);
		}

		public static bool? GetBoolNullable(IDictionary<string, object> json, string key)
		{
			return ConvertToNullable(json, key, ParseBool);
		}

		public static DateTime GetDateTimeUtc(IDictionary<string, object> json, string key, DateTime defVal = default)
		{
			return GetParsedValue(json, key, DateTimeUtils.ParseDateTimeUtc, defVal);
		}

		public static DateTime GetDate(IDictionary<string, object> json, string key, DateTime defVal = default)
		{
			return GetParsedValue(json, key, DateTimeUtils.ParseDate, defVal);
		}

		public static DateTime GetJsonUtcDateTime(IDictionary<string, object> json, string key, DateTime defVal = default)
		{
			return GetParsedValue(json, key,DateTimeUtils.ParseJsonUtcDateTime, defVal);
		}

		public static List<T> ParseList<J, T>(IEnumerable<object> jsonArray, Func<J, T> parseFunc)
		{
			// A null array gives an empty list, never null.
			if (jsonArray == null) { return new List<T>(0); }

			var items = jsonArray.ToArray();
			var targetList = new List<T>(items.Length);
			foreach (var jsonItem in items)
			{
				// Throws InvalidCastException when an item is not a J. A null result from
				// parseFunc is dropped, so the list can be shorter than the array.
				var parsedItem = parseFunc((J)jsonItem);
				if (parsedItem != null) { targetList.Add(parsedItem); }
			}

			return targetList;
		}
		
		/// <summary>
		/// Shortcut for arrays whose items are JSON objects.
		/// </summary>
		public static List<T> ParseList<T>(this IEnumerable<object> jsonArray, Func<IDictionary<string, object>, T> parseFunc) =>
			ParseList<IDictionary<string, object>, T>(jsonArray, parseFunc);

		/// <summary>
		/// With a null comparer the set uses the default comparer. Items that compare equal to one
		/// already in the set are dropped, because SortedSet.Add ignores them.
		/// </summary>
		public static SortedSet<TTargetType> ParseToSortedSet<TSourceType, TTargetType>(IEnumerable<TSourceType> jsonArray, Func<TSourceType, TTargetType> parseFunc, IComparer<TTargetType> comparer = null)
		{
			if (jsonArray == null) { return new SortedSet<TTargetType>(); }

			var items = jsonArray.ToArray();
			var targetSet = new SortedSet<TTargetType>(comparer);
			foreach (var item in items)
			{
				var parsedItem = parseFunc(item);
				if (parsedItem != null) { targetSet.Add(parsedItem); }
			}

			return targetSet;
		}
		
		private static T GetParsedValue<T>(IDictionary<string, object> json, string key, Func<object, T> parseFunc, T defVal = default)
		{
			var value = GetValue(json, key);
			// Only a null value falls back to defVal; a value that fails to parse throws.
			if (value == null) { return defVal; }
			return parseFunc(value);
		}

		public static T? ConvertToNullable<T>(IDictionary<string, object> json, string key, Func<object, T> parseFunc) where T : struct
		{
			// The value is first read as text only to check for empty or null; a stored 7 gives
			// "7".
			string stringValue = GetString(json, key);
			if (string.IsNullOrEmpty(stringValue))
			{
				return null;
			}

			stringValue = stringValue.Trim();
			// Both " null " and "NULL" give null.
			if (stringValue.Equals("null", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}

			// Parses the original stored value, not the trimmed text, so the stored 7 yields 7.
			return GetParsedValue(json, key, parseFunc);
		}
	}
}
