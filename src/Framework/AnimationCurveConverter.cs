/*
 * Json.NET converter that writes an AnimationCurve as an object holding a keys array and its pre
 * and post wrap modes. CanRead is false, so Json.NET reads curves without this converter and
 * ReadJson is never used.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using System.Linq;
using Object = System.Object;

namespace Framework {
	public class AnimationCurveConverter : JsonConverter {
		public override bool CanConvert(Type objectType) => objectType == typeof(AnimationCurve);

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer) {
			var val = (AnimationCurve) value;

			writer.WriteStartObject();

			writer.WritePropertyName("keys");
			writer.WriteStartArray();
			var keys = val.keys.ToList();
			// Each keyframe becomes an object of exactly five fields: time, value, inTangent,
			// outTangent and tangentMode.
			foreach (var key in keys) {
				writer.WriteStartObject();
				writer.WritePropertyName("time");
				writer.WriteValue(key.time);
				writer.WritePropertyName("value");
				writer.WriteValue(key.value);
				writer.WritePropertyName("inTangent");
				writer.WriteValue(key.inTangent);
				writer.WritePropertyName("outTangent");
				writer.WriteValue(key.outTangent);
				writer.WritePropertyName("tangentMode");
				writer.WriteValue(key.tangentMode);
				writer.WriteEndObject();
			}
			writer.WriteEndArray();

			writer.WritePropertyName("preWrapMode");
			// Wrap modes are written as their underlying integer values, not as enum names, e.g. a
			// number rather than "Loop".
			writer.WriteValue((int) val.preWrapMode);

			writer.WritePropertyName("postWrapMode");
			writer.WriteValue((int) val.postWrapMode);

			writer.WriteEndObject();
		}

		public override bool CanRead => false;

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer) => throw new NotSupportedException();
	}
}
