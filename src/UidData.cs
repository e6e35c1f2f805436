/*
 * Lazily created singleton holding the uid categories read from uids.json. The first access to
 * Instance starts StreamingAssetsAsyncLoader.LoadAsset and returns at once with an empty category
 * list that the load callback fills. In the editor that load runs synchronously by default, so the
 * data is ready before Instance returns. IsInitialised turns true when the callback runs. Lookups
 * are linear searches by category name or by category id.
 */
using System.Collections.Generic;
using System.IO;
using Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

public class UidData
{
    public static readonly int currentVersion = 1;
    [JsonIgnore]
    public readonly string uuidFilePath = Path.Combine(ServerConfig.keepInProductionPath, "uids.json");
    private static UidData _instance;

    public int version;
    [JsonIgnore]
    public ushort maxCategoryId;
    [JsonProperty("categories")]
    public List<UidCategory> allUidCategories;

    [JsonIgnore]
    public bool IsInitialised { get; private set; }

    #region Json

    public static UidData Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new UidData();
                _instance.version = UidData.currentVersion;
                // The callback fills this list and it is also assigned to the instance below, so
                // both see the same object whichever runs first.
                List<UidCategory> allUidCategories = new List<UidCategory>();

                StreamingAssetsAsyncLoader.LoadAsset(_instance.uuidFilePath, (string jsonText) => {
                    if (jsonText != null)
                    {
                        JObject root = Json.ParseJObject(jsonText);
                        int _version = (int) root.GetValue("version");
                        if (_version < currentVersion)
                        {
                        }

                        JArray _categories = root.Value<JArray>("categories");
                        if (_categories != null)
                        {
                            ushort maxCat = 0;
                            // Each category's id and name are copied, and maxCat tracks the
                            // highest id for maxCategoryId.
                            foreach (JObject thisCategory in _categories.Children())
                            {
                                UidCategory newCat = new UidCategory() {
                                    categoryId = (ushort) thisCategory.GetValue("categoryId"),
                                    categoryName = (string) thisCategory.GetValue("categoryName"),
                                    uids = new List<UidEntry>()
                                };
                                if (newCat.categoryId > maxCat)
                                {
                                    maxCat = newCat.categoryId;
                                }

                                JArray _uids = (JArray) thisCategory.GetValue("uids");
                                ushort maxId = 0;
                                foreach (JObject thisUid in _uids.Children())
                                {
                                    
                                    int _uid = (int) thisUid.GetValue("uid");
                                    // The low 16 bits are the entry number within its category.
                                    // For uid 0x00030005, GetUidCategory finds category 3 and this
                                    // yields entry 5.
                                    ushort id = (ushort) (_uid & 0xFFFF);
                                    if (id > maxId)
                                    {
                                        maxId = id;
                                    }

                                    UidEntry entry = new UidEntry() {
                                        uid = _uid,
                                        uidName = (string) thisUid.GetValue("uidName"),
                                        isActive = (bool)thisUid.GetValue("isActive")
                                    };
                                    newCat.uids.Add(entry);
                                }
                                allUidCategories.Add(newCat);
                                // Set after all entries are read; a category with no uids gets 0.
                                newCat.maxEntryId = maxId;
                            }
                            _instance.maxCategoryId = maxCat;
                        }
                    }
                    // Set even when the file is missing and jsonText is null, so it means the load
                    // attempt finished, not that any data exists.
                    _instance.IsInitialised = true;
                });
                _instance.allUidCategories = allUidCategories;
            }
            return _instance;
        }
    }

    #endregion

    public bool TryGetUidCategory(string name, out UidCategory category)
    {
        // Finds the first category whose name matches exactly (ordinal string equality); category
        // is null on failure.
        category = allUidCategories.Find((UidCategory cat) => cat.categoryName == name);
        return category != null;
    }

    public UidCategory GetUidCategory(Uid uid)
    {
        // The upper 16 bits select the category: 0x00030005 >> 16 = 3. The cast to ushort keeps
        // only the low 16 bits of the shifted value.
        ushort uidCat = (ushort) (uid >> 16);
        return allUidCategories.Find((UidCategory cat) => cat.categoryId == uidCat);
    }

    public ushort GetUidValueInCategory(Uid uid)
    {
        ushort resultUid = (ushort) (uid & 0xFFFF);
        return resultUid;
    }

    /// <summary>
    /// Matches the full uid inside its category; returns null if either the category or the entry
    /// is absent.
    /// </summary>
    public string GetUidName(Uid uid)
    {
        UidCategory cat = GetUidCategory(uid);
        if(cat == null)
        {
            return null;
        }

        UidEntry entry = cat.uids.FirstOrDefault((u) => u.uid == uid);
        if (entry == null)
        {
            return null;
        }

        return entry.uidName;
    }

    public bool TryGetUid(string uidCategoryName, string uidName, out Uid uid)
    {
        // We specifically don't add this to a cache dictionary of names to uids, so that we can still get
        // newly added uids after the game has booted
        uid = Uid.InvalidUid;
        // Returns the first entry with this name in the category; uid stays InvalidUid when no
        // match is found.
        if (TryGetUidCategory(uidCategoryName, out UidCategory cat))
        {
            foreach (UidEntry current in cat.uids)
            {
                if (current.uidName == uidName)
                {
                    uid = (Uid) current.uid;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Collapses "not found" into InvalidUid (0), so a stored uid of 0 cannot be told apart from a
    /// miss.
    /// </summary>
    public Uid GetUid(string uidCategoryName, string uidName)
    {
        if (TryGetUid(uidCategoryName, uidName, out Uid uid))
        {
            return uid;
        }
        return Uid.InvalidUid;
    }
}
