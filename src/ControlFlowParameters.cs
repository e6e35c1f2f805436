/*
 * Lets graph fields hold negative placeholder keys that are replaced at run time by entries from a
 * parameter list. Each ControlFlowParameter keeps its value as an object. It is written to a
 * string for Unity serialization and parsed back as an int when its type is below 256, or kept as
 * text otherwise. Get maps key -1 to index 0, -2 to index 1, and so on, and passes non-negative
 * keys through unchanged.
 */
using Framework;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class ControlFlowParameter : ISerializationCallbackReceiver
{
    [UnityEngine.SerializeField]
    private string serializedValue;

    [JsonIgnore]
    public ParameterType parameterType = ParameterType.Unassigned;

    /// <summary>
    /// A boxed int 0, so the int Get can unbox it even when nothing was assigned.
    /// </summary>
    public object value = 0;

    public enum ParameterType
    {
        Unassigned = -1,
        Integer = 0,
        Graph = 1,
        Quest = 2,
        Variable = 3,
        Module = 4,
        Text = 5,
        DropTable = 6,
        Character = 7,
        Item = 8,
        /// <summary>
        /// The numeric threshold matters: types from 256 up are kept as strings, and all lower
        /// types are parsed as integers.
        /// </summary>
        String = 256,
        ImportantItem = 257,        
    }

    public void OnBeforeSerialize()
    {
        if (this.value != null)
        {
            this.serializedValue = this.value.ToString();
        }
    }

    public void OnAfterDeserialize()
    {
        if (!this.serializedValue.IsNullOrEmpty())
        {
            // Unassigned (-1) also falls below 256, so its text is parsed as an int. Non-numeric
            // text makes int.Parse throw.
            if ((int)this.parameterType < 256)
                this.value = int.Parse(this.serializedValue);
            else
                this.value = this.serializedValue;
        }
    }
}

/// <summary>
/// Stores an array of "special" control flow arguments. (Usually an alternative to hard-coded values to maximise re-use.)
/// </summary>
[System.Serializable]
public class ControlFlowParameters
{
    public ControlFlowParameter[] parameters = new ControlFlowParameter[0];

    /// <summary>
    /// Returns the parameterized version of the specified key. This should be passed negative numbers ONLY!
    /// </summary>
    public int Get(int key)
    {
        if (key >= 0)
            return key;

        if (this.parameters.IsNullOrEmpty())
        {
            Debug.LogError("Requesting a parameter from NULL or empty parameters!");
            return key;
        }

        // Worked example: key -3 gives index -(-3 + 1) = 2, the third parameter.
        int index = -(key + 1);
        if (index >= this.parameters.Length)
        {
            Debug.LogError("Index out of range - requesting parameter " + index + " but only " + this.parameters.Length + " parameters!");
            // An out-of-range index returns 0, while an empty list returns the key itself.
            return 0;
        }

        // Unboxing needs the value to be a boxed int. A string value here throws
        // InvalidCastException.
        return (int)this.parameters[index].value;
    }

    /// <summary>
    /// Returns the parameterized version of the specified key. This should be passed negative numbers ONLY!
    /// </summary>
    public string Get(string key)
    {
        int parsed;
        // Only two-character strings that parse to a negative number count as placeholders, so
        // "-1" to "-9". For example, "-10" fails the length test and is returned as written.
        if (key.IsNullOrEmpty() || key.Length != 2 || !int.TryParse(key, out parsed) || parsed >= 0)
            return key;

        if (this.parameters.IsNullOrEmpty())
        {
            Debug.LogError("Requesting a parameter from NULL or empty parameters!");
            return key;
        }

        // Worked example: "-4" parses to -4, giving index 3.
        int index = -(parsed + 1);
        if (index >= this.parameters.Length)
        {
            Debug.LogError("Index out of range - requesting parameter " + index + " but only " + this.parameters.Length + " parameters!");
            return null;
        }

        // The value must be a string or null, or the cast throws.
        return (string)this.parameters[index].value;
    }
}
