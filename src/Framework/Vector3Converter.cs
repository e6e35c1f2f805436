/*
 * Json.NET converter that writes a Vector3 as an object holding only its x, y and z floats.
 * CanRead is false, so Json.NET reads Vector3 with its default handling instead of calling
 * ReadJson.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using Object = System.Object;

namespace Framework {
	/// <summary>Like default serializer but ignores Vector3.normalized and .magnitude</summary>
	public class Vector3Converter : JsonConverter {
		public override bool CanConvert(Type objectType) => objectType == typeof(Vector3);

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
			// Unboxing cast; CanConvert limits this converter to Vector3.
			var vec = (Vector3) value;
			writer.WriteStartObject();
			writer.WritePropertyName("x");
			writer.WriteValue(vec.x);
			writer.WritePropertyName("y");
			writer.WriteValue(vec.y);
			writer.WritePropertyName("z");
			writer.WriteValue(vec.z);
			writer.WriteEndObject();
		}

		public override bool CanRead => false;

		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer) => throw new NotSupportedException();
	}
}
