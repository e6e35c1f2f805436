/*
 * Classes carrying this attribute keep their components enabled when MonoSingleton disables
 * behaviours on quit.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ExcludeFromBruteForceDisableAttribute : Attribute
{
	public ExcludeFromBruteForceDisableAttribute() { }
}
