/*
 * Json.NET converter for DateTimeOffset. Writing passes the value to the writer. Reading parses
 * the token text with the invariant culture, allows leading, inner and trailing whitespace, and
 * adjusts the result to UTC.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Framework {
	public class DateTimeOffsetConverter : JsonConverter {
		public override bool CanConvert(Type objectType) => objectType == typeof(DateTimeOffset);

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			writer.WriteValue((DateTimeOffset) value);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			// The token value is cast to string; Json's own readers turn date parsing off, so
			// dates reach here as strings.
			return ParseWithBugWorkaround((string) reader.Value);
		}

		public static DateTimeOffset ParseWithBugWorkaround(string s) => DateTimeOffset.Parse(s,
			CultureInfo.InvariantCulture,
			DateTimeStyles.RoundtripKind | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite |
			DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowLeadingWhite);
	}
}
