/*
 * Holds a summary of one character and carries it over JSON and the network. OwnershipState
 * reduces the figure id and three ownership flags to one enum value. For JSON, the nested
 * converter turns the figure id into a string and back. For the network, Serialise writes fields
 * in a fixed order and Deserialise reads them back in exactly that order, so the two must change
 * together.
 */
using Framework;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class CharacterOverview : NetworkSerialisable
{
    public enum CharacterOwnershipState { Digital, Unclaimed, ClaimedBySelfNotPresent, ClaimedBySelfPresent, ClaimedByOther }

    /// <summary>
    /// Writes a FigureId as its ToString text and rebuilds it with FigureId.FromRawId, so the JSON
    /// holds a plain string rather than an object.
    /// </summary>
    public class FigureIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(FigureId);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((FigureId)value).ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var id = serializer.Deserialize<string>(reader);
            return FigureId.FromRawId(id);
        }
    }

    public int characterDatabaseID;
    public DisplayName characterName;
    [JsonConverter(typeof(FigureIdConverter))]
    public FigureId figureId;
    public bool hasOwner;
    public DisplayName ownerUserName;
    public bool isClientOwner;
    public bool isFigurePresent;
    public StatsArrayEntry figureBonusStat;
    public long lastSelectTime = 0;
    private Dictionary<int, int> currentAttachments = null;
    public int level;

    public bool IsDigitalOnly
    {
        get
        {
            return figureId == FigureId.INVALID;
        }
    }

    /// <summary>
    /// The checks run in a fixed order and the first match wins: a valid figure id with hasOwner
    /// true and isClientOwner false gives ClaimedByOther, whatever isFigurePresent is.
    /// </summary>
    public CharacterOwnershipState OwnershipState
    {
        get
        {
            if (IsDigitalOnly)
            {
                return CharacterOwnershipState.Digital;
            }

            if (!hasOwner)
            {
                return CharacterOwnershipState.Unclaimed;
            }

            if (!isClientOwner)
            {
                return CharacterOwnershipState.ClaimedByOther;
            }

            if (!isFigurePresent)
            {
                return CharacterOwnershipState.ClaimedBySelfNotPresent;
            }

            return CharacterOwnershipState.ClaimedBySelfPresent;
        }
    }



    void NetworkSerialisable.Serialise(NetworkWriter writer)
    {
        writer.Write(characterDatabaseID);
        writer.Write(characterName);
        writer.Write(ownerUserName);
        writer.Write(hasOwner);
        writer.Write(isClientOwner);
        writer.Write(figureId);
        writer.Write(level);
        // A presence flag comes before the optional bonus stat, which is written as its stat enum
        // followed by its value.
        writer.Write(figureBonusStat != null);

        if (figureBonusStat != null)
        {
            writer.WriteEnum(figureBonusStat.m_Stat);
            writer.Write(figureBonusStat.m_Value);
        }

        writer.Write(lastSelectTime);
    }

    /// <summary>
    /// isFigurePresent is not part of the wire data, so it keeps its local value after reading.
    /// </summary>
    void NetworkSerialisable.Deserialise(NetworkReader reader)
    {
        characterDatabaseID = reader.ReadInt32();
        characterName = reader.ReadNetworkSerialisable<DisplayName>();
        ownerUserName = reader.ReadNetworkSerialisable<DisplayName>();
        hasOwner = reader.ReadBoolean();
        isClientOwner = reader.ReadBoolean();
        figureId = reader.ReadNetworkSerialisable<FigureId>();
        level = reader.ReadInt32();

        // When the flag is false, figureBonusStat keeps whatever value this instance already had.
        if (reader.ReadBoolean())
        {
            figureBonusStat = new StatsArrayEntry(reader.ReadEnum<StatsComponent.Stat>());
            figureBonusStat.m_Value = reader.ReadSingle();
        }

        lastSelectTime = reader.ReadInt64();
    }
}
