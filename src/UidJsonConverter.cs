/*
 * Json.NET converter, used only for Uid, that writes the raw integer and reads an integer back.
 * The JSON therefore holds a plain number instead of an object with a value field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class UidJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Uid);
    }
    
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // value must be a boxed Uid; the Uid cast unboxes it, and the int cast uses the implicit
        // operator.
        serializer.Serialize(writer, (int) (Uid) value);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        int idNumber = serializer.Deserialize<int>(reader);
        return (Uid) idNumber;
    }
}
