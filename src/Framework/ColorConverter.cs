/*
 * Json.NET converter that writes a Color as an object with float fields r, g, b and a, in that
 * order. CanRead is false, so reading uses Json.NET's default handling.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using Object = System.Object;

namespace Framework {
	public class ColorConverter : JsonConverter {
		public override bool CanConvert(Type objectType) => objectType == typeof(Color);

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
			// Unboxing cast; CanConvert limits this converter to Color values.
			var color = (Color) value;
			writer.WriteStartObject();
			writer.WritePropertyName("r");
			writer.WriteValue(color.r);
			writer.WritePropertyName("g");
			writer.WriteValue(color.g);
			writer.WritePropertyName("b");
			writer.WriteValue(color.b);
			writer.WritePropertyName("a");
			writer.WriteValue(color.a);
			writer.WriteEndObject();
		}

		public override bool CanRead => false;

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer) => throw new NotSupportedException();
	}
}
