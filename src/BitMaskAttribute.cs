/*
 * Unity field attribute that stores a System.Type for a property drawer to read.
 */
using UnityEngine;
using System;

public class BitMaskAttribute : PropertyAttribute
{
    public System.Type type;
    public BitMaskAttribute (System.Type type)
    {
        this.type = type;
    }
}
