/*
 * Loads JSON text assets from Unity Resources and turns them into typed objects or parsed
 * JObjects. Every Load overload funnels into the four-argument string version, which deserializes
 * either the whole file or only the value of one top-level property when a property name is given.
 * Open instead parses the file and checks its "type" and "version" fields against expected values.
 * On a type or version mismatch it logs an error and returns null. A missing asset also makes Open
 * return null, and makes Load return null.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Object = UnityEngine.Object;

public class DataHelper
{
   // Loads up json file and deserializes based on T
    public static T Load<T>(string filename, int version) where T : class
   {
       // A null property name resolves to the string-typed overload and means the whole file is
       // deserialized as T.
       return Load<T>(filename, typeof(T).Name, null, version);
   }

   public static T Load<T>(string filename, string propertyName, int version = 1) where T : class
   {
       // The file name is passed again in the type-name position, and only the named property's
       // value is deserialized.
       return Load<T>(filename, filename, propertyName, version);
   }

   // Reads the whole file, like Load<T>(filename, typeName, null, integerVersion).
   public static T Load<T>(string filename, string typeName, int integerVersion, string propertyName = null) where T : class
   {
       // Only reorders the arguments so the integer version can come before an optional property
       // name.
       return Load<T>(filename, typeName, propertyName, integerVersion);
   }
   public static T Load<T>(string filename, string typeName, string propertyName, int version = 1) where T : class
   {
        T retVal = null;
        // Resources.Load looks the file up by path under a Resources folder, without extension,
        // and gives null when nothing matches, so retVal stays null.
        TextAsset asset = Resources.Load<TextAsset>(filename);
        if (asset != null)
        {
            string jsonString = asset.text;
            if (Framework.StringExt.IsSetAndNonEmpty(propertyName))
            {
                // JObject.Parse throws on malformed JSON or when the root is not an object, so a
                // property lookup needs an object at the top level.
                JObject jobj = JObject.Parse(jsonString);
                if (jobj != null)
                {
                    JToken value = jobj.GetValue(propertyName);
                    // The selected token is turned back into JSON text and deserialized on its
                    // own, so T must match that property's value rather than the whole file.
                    retVal = JsonConvert.DeserializeObject<T>(value.ToString());
                }
            }
            else
            {
                // Streaming through a JsonTextReader lets the serializer read the text directly
                // without first building a token tree.
                using (StringReader fileStringReader = new StringReader(jsonString))
                using (JsonTextReader jsonTextReader = new JsonTextReader(fileStringReader))
                {
                    JsonSerializer serialiser = new JsonSerializer();

                    retVal = serialiser.Deserialize<T>(jsonTextReader);
                }
            }
        }

        return retVal;
    }

    public static JObject Open(string filename, string typeName, int version, out string jsonString)
    {
        TextAsset asset = Resources.Load<TextAsset>(filename);
        if (asset != null)
        {
            jsonString = asset.text;
            JObject jobj = JObject.Parse(jsonString);
            if (jobj != null)
            {
                string fileTypeName = (string)jobj.GetValue("type");
                if (!fileTypeName.Equals(typeName))
                {
                    Debug.LogError("Error loading '" + filename + "'!\n" + "Expecting type'" + typeName + "' but found '" + fileTypeName + "'");
                }
                else
                {
                    // The explicit cast converts the "version" token to an int for an exact
                    // comparison; a file with version 2 against an expected 1 is rejected.
                    int fileVersion = (int)jobj.GetValue("version");
                    if (fileVersion != version)
                    {
                        Debug.LogError("Error loading '" + filename + "'!\nExpecting version '" + version + "' but found '" + fileVersion + "'");
                    }
                    else
                    {
                        return jobj;
                    }
                }
            }
        }

        // Every failure path reaches this point: a missing asset, a type mismatch or a version
        // mismatch. The out parameter must be assigned on all paths, so callers receive null for
        // both the object and the text.
        jsonString = null;
        return null;
    }

    public static JObject Open<T>(string filename, int version, out string jsonString) where T : class
    {
        return Open(filename, typeof(T).Name, version, out jsonString);
    }

    /// <summary>
    /// Convenience form for callers that only need the parsed object and not the raw text.
    /// </summary>
    public static JObject Open<T>(string filename, int version) where T : class
    {
        string jsonString;
        return Open(filename, typeof(T).Name, version, out jsonString);
    }
}
