/*
 * Command "load", priority 900, which asks the context's manager to load the given map at a named
 * entry point. It overrides serverOwned to false, so it is client owned.
 */
using UnityEngine;
using Framework;

[ControlFlowCommand("load", "Load Map", 900)]
public sealed class LoadMapCommand : ControlFlowCommand
{
	[Map]
	public int map;
	public string zoneEntryPoint;

	//----------------------------------------------

	public override bool serverOwned { get { return false; } }

	//----------------------------------------------------------------

	public override void Execute(ControlFlowContext context)
	{
		context.manager.LoadMap(map, zoneEntryPoint);
	}
}
