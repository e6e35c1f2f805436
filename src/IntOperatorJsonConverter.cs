/*
 * Writes an IntOperator as its display name from IntOperator.Names and reads it back by finding
 * that name and returning the Operators entry at the same index.
 */
using System;
using Newtonsoft.Json;

public class IntOperatorJsonConverter : JsonConverter
{
    public override bool CanConvert( Type objectType )
    {
        return objectType == typeof( IntOperator );
    }

    public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
    {
        var value = serializer.Deserialize<string>( reader );
        // The read name must match a Names entry exactly, including case.
        var index = Array.IndexOf( IntOperator.Names, value );
        var newValue = IntOperator.Operators[index];
        return newValue;
    }

    public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
    {
       var index = Array.IndexOf( IntOperator.Operators, value );
       var newValue = IntOperator.Names[index];
       serializer.Serialize( writer, newValue );
    }          
}
