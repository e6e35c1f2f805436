/*
 * Writes animator parameter names as JSON strings, turning the value "None" into an empty string,
 * and returns the stored string unchanged on read.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

public class AnimatorParameterJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(string);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        return serializer.Deserialize<string>(reader);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var s = value as string;
        if(s.Equals("None"))
        {
            s = string.Empty;
        }
        serializer.Serialize(writer, s);
    }
}
