/*
 * Reads Item JSON polymorphically. It loads the object, picks the concrete class from its type
 * property, and deserialises that class using private settings. The resolver in those settings
 * hides the converter on Item types, so the inner call does not re-enter ReadJson. CanWrite is
 * false, so Json.NET writes items with its default serialisation.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public class ItemJsonConverter : JsonConverter
{
    static JsonSerializerSettings settings = new JsonSerializerSettings
    {
        ContractResolver = new ItemResolver(),
    };

    /// <summary>
    /// Matches only the exact Item type.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return (objectType == typeof(Item));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var item = JObject.Load(reader);

        // A missing type property makes the indexer return null and this call throw. A value with
        // no case below reaches default and throws.
        switch (item["type"].ToObject<ItemType>())
        {
            // Each branch turns the JObject back into text and parses it again as the chosen
            // class.
            case ItemType.Generic: return JsonConvert.DeserializeObject<Item>(item.ToString(), settings);
            case ItemType.Weapon: return JsonConvert.DeserializeObject<WeaponItem>(item.ToString(), settings);
            case ItemType.Shield: return JsonConvert.DeserializeObject<ShieldItem>(item.ToString(), settings);
            case ItemType.Armour: return JsonConvert.DeserializeObject<ArmourItem>(item.ToString(), settings);
            case ItemType.Trinket: return JsonConvert.DeserializeObject<TrinketItem>(item.ToString(), settings);
            case ItemType.Corestone: return JsonConvert.DeserializeObject<CorestoneItem>(item.ToString(), settings);
            case ItemType.PetEgg: return JsonConvert.DeserializeObject<PeteggItem>(item.ToString(), settings);
            case ItemType.ItemBundle: return JsonConvert.DeserializeObject<ItemBundle>(item.ToString(), settings);
            case ItemType.Currency: return JsonConvert.DeserializeObject<CurrencyItem>(item.ToString(), settings);
            default: throw new Exception();
        }
    }

    public override bool CanWrite { get { return false; } }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    //https://stackoverflow.com/questions/33213898/json-net-serialize-polymorhic-class-hierarchies-go-in-depth
    class ItemResolver : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            // Returning null for every concrete Item type makes the class-level converter
            // attribute invisible to the inner deserialisation, which would otherwise recurse
            // without end.
            if (typeof(Item).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                return null; // pretend Item has no converter
            return base.ResolveContractConverter(objectType);
        }
    }
}
