using System;
using UnityEngine.Networking;

namespace Framework
{
	/// <summary>
	/// Network RPC attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class NetworkRPCAttribute : Attribute 
	{
	}
}
