/*
 * Serialisable condition data: each condition holds a type written as its name, plus an integer
 * operator and value. The array wrapper defaults to empty.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class GenericCondition
{
    [JsonConverter(typeof(StringEnumConverter))] public GenericConditionType m_Type;
    public int m_Operator;
    public int m_Value;
};

[Serializable]
public class GenericConditionArray
{
    public GenericCondition[] conditions = new GenericCondition[0];
};
