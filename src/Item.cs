/*
 * Base item record shared by every item kind. JSON reading goes through ItemJsonConverter, which
 * builds the subclass named by the type field. Network transfer uses Serialise and Deserialise,
 * which move a fixed sequence of Int32 fields that subclasses extend. Subclasses override type and
 * the virtual predicates, which here return false, 0 or CharacterRace.None. CanCorestoneBeEquipped
 * combines this item's own predicates with those of the stone it is given.
 */
using System;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/*
 * Item JSON Converter is required to deserialise specialised items:
 * https://stackoverflow.com/questions/8030538/how-to-implement-custom-jsonconverter-in-json-net
 */
[JsonConverter(typeof(ItemJsonConverter))]
[Serializable]
public class Item : NetworkSerialisable
{
    public int id;
    public string name;
    [Text] public int playerFacingName;
    [Text] public int description;
    [GameAsset] public int icon;
    [GameAsset] public int iconBackground = 61486545;
    [GameAsset] public int asset;
    [JsonConverter(typeof(StringEnumConverter))] public InventorySlot inventorySlot = InventorySlot.Bag;
    public int stackSize = 1;
    public int costPrice = 50000;
    public int customCurrency;
    public int salePrice;

    public bool m_IsUnique;
    public int m_GraphID;
    public int m_GraphParameter;
    public LootPickupDefinition m_LootPickupDefinition;
    public bool m_DoNotAddToInventory;

    [JsonConverter(typeof(StringEnumConverter))] public virtual ItemType type { get { return ItemType.Generic; } }
    /// <summary>
    /// Stackable only when stackSize is above 1, so the default of 1 is not stackable.
    /// </summary>
    public bool IsStackable() { return stackSize > 1; }
    [JsonIgnore] public virtual bool IsCorestoneEquippable { get { return false; } }
    public virtual string TypeName() { return "Item"; }
    public override string ToString() { return name; }

    public Item()
    {
    }

    /// <summary>
    /// Copies only these eight fields; id, name, description, customCurrency and every m_ field
    /// keep their field initialiser values.
    /// </summary>
    public Item(Item other)
    {
        playerFacingName = other.playerFacingName;
        icon = other.icon;
        iconBackground = other.iconBackground;
        asset = other.asset;
        stackSize = other.stackSize;
        inventorySlot = other.inventorySlot;
        costPrice = other.costPrice;
        salePrice = other.salePrice;
    }

    public virtual Item Clone()
    {
        // MemberwiseClone copies the runtime type, so a subclass clones as that subclass, but
        // reference-typed fields end up shared between original and clone.
        return (Item)MemberwiseClone();
    }
    
    public bool IsGeneric()             { return type == ItemType.Generic;        }
    public bool IsCorestone()           { return type == ItemType.Corestone;      }
    
    public bool IsWeapon()              { return type == ItemType.Weapon;         }
    public bool IsShield()              { return type == ItemType.Shield;         }
    public bool IsTrinket()             { return type == ItemType.Trinket;        }
    public bool IsArmour()              { return type == ItemType.Armour;         }
    
    public bool IsCurrency()            { return type == ItemType.Currency;       }
    public bool IsPetEgg()              { return type == ItemType.PetEgg;         }
    public bool IsBundle()              { return type == ItemType.ItemBundle;     }

    /// <summary>
    /// True for bundles, pet eggs, currency and generic items; weapon, shield, trinket, armour and
    /// corestone types return false.
    /// </summary>
    public bool CanBeUnique()           { return type == ItemType.ItemBundle ||
                                                 type == ItemType.PetEgg ||
                                                 type == ItemType.Currency ||
                                                 type == ItemType.Generic ; }


    // Stones
    public virtual bool IsSpiritStone()     { return false; }
    public virtual bool IsWarStone()        { return false; }
    public virtual bool IsBattleStone()     { return false; }


    //2H & 1H Weapons
    public virtual bool IsTwoHandedWeapon() { return false; }
    public virtual bool IsOneHandedWeapon() { return false; }

    //Melee & Ranged Weapons
    public virtual bool IsMeleeWeapon()     { return false; }
    public virtual bool IsRangedWeapon()    { return false; }

    //Melee & Ranged 1H Weapons
    public virtual bool IsR1HWeapon()       { return false; }
    public virtual bool IsM1HWeapon()       { return false; }

    //Melee & Ranged 2H Weapons
    public virtual bool IsM2HWeapon()       { return false; }
    public virtual bool IsR2HWeapon()       { return false; }

    //Slashing is short range, like a sword
    public virtual bool IsJetpack()         { return false; }
    public virtual bool IsSlashingWeapon()  { return false; }
    public virtual bool IsCrushingWeapon()  { return false; }

    //Requirements
    public virtual int GetItemLevelRestriction()        { return 0; }
    public virtual CharacterRace GetItemRaceRestriction() { return CharacterRace.None; }

    public virtual int Rarity() { return 0; }

    /// <summary>
    /// The target item must first report IsCorestoneEquippable. Then armour takes spirit stones,
    /// one-handed weapons take battle stones and two-handed weapons take war stones; every other
    /// pairing returns false. Once the first check passes, _CorestoneItem must be non-null or the
    /// predicate call throws.
    /// </summary>
    public bool CanCorestoneBeEquipped(Item _CorestoneItem)
    {
        if (!IsCorestoneEquippable)
            return false;

        if (type == ItemType.Armour && _CorestoneItem.IsSpiritStone())
            return true;

        if (IsOneHandedWeapon() && _CorestoneItem.IsBattleStone())
            return true;

        if (IsTwoHandedWeapon() && _CorestoneItem.IsWarStone())
            return true;

        return false;
    }

    #region Serialisation

    /// <summary>
    /// Reads the same ten Int32 values in the same order Serialise writes them. name,
    /// customCurrency and the m_ fields are not sent. Overrides call this first and then read their
    /// own additions.
    /// </summary>
    public virtual void Deserialise(NetworkReader reader)
    {
        id = reader.ReadInt32();
        playerFacingName = reader.ReadInt32();
        description = reader.ReadInt32();
        icon = reader.ReadInt32();
        iconBackground = reader.ReadInt32();
        asset = reader.ReadInt32();
        inventorySlot = (InventorySlot)reader.ReadInt32();
        stackSize = reader.ReadInt32();
        costPrice = reader.ReadInt32();
        salePrice = reader.ReadInt32();
    }

    public virtual void Serialise(NetworkWriter writer)
    {
        writer.Write(id);
        writer.Write(playerFacingName);
        writer.Write(description);
        writer.Write(icon);
        writer.Write(iconBackground);
        writer.Write(asset);
        writer.Write((int)inventorySlot);
        writer.Write(stackSize);
        writer.Write(costPrice);
        writer.Write(salePrice);
    }

    #endregion
}
