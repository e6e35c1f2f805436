/*
 * Writes a FlagOperator as its display name from FlagOperator.Names and turns that name back into
 * the shared singleton when reading, so deserialized operators are the same instances as the
 * static fields.
 */
using Newtonsoft.Json;

using System;

public class FlagOperatorJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(FlagOperator);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        string name = serializer.Deserialize<string>(reader);
        // A name missing from Names gives index -1, and indexing Operators with it throws
        // IndexOutOfRangeException.
        int index = Array.IndexOf(FlagOperator.Names, name);
        var flagOperator = FlagOperator.Operators[index];
        return flagOperator;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        int index = Array.IndexOf(FlagOperator.Operators, value);
        var name = FlagOperator.Names[index];
        serializer.Serialize(writer, name);
    }
}
