/*
 * Json.NET converter for long and ulong. It either always writes quoted strings, or writes plain
 * numbers and quotes only values a double cannot represent exactly. Reading converts the token
 * back with Convert.ChangeType.
 */
using System;
using Newtonsoft.Json;
using Object = System.Object;

namespace Framework {
	/// <summary>Defines how long (and ulong) numbers are represented in JSON.</summary>
	public class LongAndUlongConverter : JsonConverter {
		readonly bool alwaysQuote;

		public LongAndUlongConverter(bool alwaysQuote) {
			this.alwaysQuote = alwaysQuote;
		}

		public override bool CanConvert(Type objectType) => objectType == typeof(long) || objectType == typeof(ulong);

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
			if (alwaysQuote) writer.WriteValue(value.ToString());
			else {
				long num;
				// In the default unchecked context, a ulong above long.MaxValue turns negative
				// here and is quoted at once.
				if (value is ulong ulong_value) {
					num = (long) ulong_value;
					if (num < 0) { writer.WriteValue(value.ToString()); return; }
				} else num = (long) value;

				double doublePrecision = num;
				// Round-trip test: 2^53+1 becomes 2^53 as a double and so is quoted, while 2^53
				// itself passes and is written as a number.
				if (doublePrecision >= long.MinValue && doublePrecision <= long.MaxValue && (long) doublePrecision == num) writer.WriteValue(value);
				else writer.WriteValue(value.ToString());
			}
		}

		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) =>
			Convert.ChangeType(reader.Value, objectType);
	}
}
