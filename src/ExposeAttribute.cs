/*
 * Marks a class, field, property or method with an optional category and read-only and auto-close
 * flags; options has no constructor parameter and is set only as a named argument.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
public class ExposeAttribute : Attribute
{
  public string category;

  public object[] options = null;

  public bool readOnly = false;

  public bool autoClose = false;

  public ExposeAttribute(string category = null, bool autoClose = false, bool readOnly = false)
  {
    this.category = category;
    this.autoClose = autoClose;
    this.readOnly = readOnly;
  }
}
