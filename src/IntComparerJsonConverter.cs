/*
 * Writes an IntComparer as its entry in IntComparer.Names and reads it back by finding that name
 * and returning the Comparers entry at the same index, so the two arrays must stay aligned.
 */
using System;
using Newtonsoft.Json;

public class IntComparerJsonConverter : JsonConverter
{
    public override bool CanConvert( Type objectType )
    {
        return objectType == typeof( IntComparer );
    }

    public override object ReadJson( JsonReader reader, Type objectType, object existingValue  , JsonSerializer serializer )
    {
        var value = serializer.Deserialize<string>( reader );
        // A JSON null reads back as null; an unlisted name throws.
        if ( value == null )
            return null;
        var index = Array.IndexOf( IntComparer.Names, value );
        if ( index < 0 )
            throw new JsonSerializationException( "Unknown IntComparer name: " + value );
        var newValue = IntComparer.Comparers[index];
        return newValue;
    }

    public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
    {
       var index = Array.IndexOf( IntComparer.Comparers, value );
       var newValue = IntComparer.Names[index];
       serializer.Serialize( writer, newValue );
    }          
}
