using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Framework
{
	/// <summary>
	/// Network RPC class - handles RPC marshalling & invocation for certain method on specific instance.
	/// </summary>
	public class NetworkRPC
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Framework.NetworkRPC"/> class.
		/// </summary>
		/// <param name="_methodHash">Network RPC method hash value.</param>
		/// <param name="_method">Method.</param>
		/// <param name="_invokeInstance">Invoke instance.</param>
		public NetworkRPC(int _methodHash, MethodInfo _method, NetworkBehaviour _invokeInstance, ParameterInfo[] _parameters)
		{
			MethodHash = _methodHash;
			method = _method;
			invokeInstance = _invokeInstance;
			parameters = _parameters;
			parameterTypes = parameters.Select(pt => pt.ParameterType).ToArray();
			Statistics = new RPCStat();
		}

		/// <summary>
		/// Reply callbacks can only be Action&lt;T&gt; for types registered here. Any other reply
		/// type fails in CreateDelegate unless it is registered with RegisterDelegateFactory.
		/// </summary>
		static NetworkRPC()
		{
			RegisterDelegateFactory<bool>();
			RegisterDelegateFactory<sbyte>();
			RegisterDelegateFactory<byte>();
			RegisterDelegateFactory<short>();
			RegisterDelegateFactory<ushort>();
			RegisterDelegateFactory<int>();
			RegisterDelegateFactory<long>();
			RegisterDelegateFactory<ulong>();
			RegisterDelegateFactory<float>();
			RegisterDelegateFactory<double>();
			RegisterDelegateFactory<NetworkSerialisable>();
			RegisterDelegateFactory<NetworkBehaviour>();
			RegisterDelegateFactory<NetworkEntity>();
		}

		public static void RegisterDelegateFactory<T>()
		{
			if (!replyDelegateFactory.ContainsKey(typeof(T)))
			{
				replyDelegateFactory.Add(typeof(T), CreateAction<T>);
			}
		}

		private static Action<T> CreateAction<T>(Action<object, Type> innerAction)
		{
			// Adapts the typed Action<T> the RPC method receives into the untyped callback. The
			// reply keeps its declared type T even when the value is null.
			return (T v) => innerAction(v, typeof(T));
		}

		/// <summary>
		/// Gets the RPC method hash value.
		/// </summary>
		/// <value>The method token.</value>
		public int MethodHash { get; private set; }

		/// <summary>
		/// Gets the method name.
		/// </summary>
		/// <value>The name of the RPC method.</value>
		public string MethodName
		{
			get { return method.Name; }
		}

		/// <summary>
		/// Gets the method description.
		/// </summary>
		/// <value>The method description.</value>
		public string MethodDescription
		{
			// Substring(5) drops the first five characters of the method signature text. This
			// throws if that text is shorter than five characters.
			get { return method.ToString().Substring(5); }
		}

		/// <summary>
		/// Gets the name of the RPC class.
		/// </summary>
		/// <value>The name of the RPC class.</value>
		public string BehaviourName
		{
			get { return invokeInstance.GetType().FullName; }
		}

		/// <summary>
		/// Gets the RPC method parameters.
		/// </summary>
		/// <value>The RPC method parameters.</value>
		public IEnumerable<ParameterInfo> Parameters
		{
			get
			{
				// A trailing Action<T> parameter is the reply callback, which is supplied locally
				// and never serialised.
				int serialisedParamLength = HasAsyncResponse ? parameters.Length - 1 : parameterTypes.Length;
				for (int i = 0; i < serialisedParamLength; ++i)
					yield return parameters[i];			
			}
		}

		/// <summary>
		/// Gets a value indicating whether this method has async response (i.e. the last parameter is a reply callback).
		/// </summary>
		/// <value><c>true</c> if has async response; otherwise, <c>false</c>.</value>
		private bool HasAsyncResponse
		{
			get
			{
				if (parameterTypes.Length == 0)
					return false;

				Type replyParamType = parameterTypes[parameterTypes.Length - 1];
				if (!replyParamType.IsGenericType)
					return false;

				if (replyParamType.GetGenericTypeDefinition() == typeof(Action<>))
					return true;

				return false;
			}
		}

		/// <summary>
		/// Gets the statistics for this RPC method.
		/// </summary>
		/// <value>The statistics.</value>
		public RPCStat Statistics { get; private set; }

		/// <summary>
		/// Invoke the RPC method using parameters read from the reader.
		/// </summary>
		/// <param name="netEntity">Associated network entity for RPC.</param>
		/// <param name="reader">Reader holding the serialised parameters.</param>
		/// <param name="replyCallback">Callback receiving the reply value and its type.</param>
		public void Invoke(NetworkEntity netEntity, NetworkReader reader, Action<object, Type> replyCallback)
		{
			try
			{
				// The array is sized for every parameter, including the reply callback slot, which
				// is filled after the wire parameters are read.
				object[] invokeParams = new object[parameterTypes.Length];

				int paramLength = HasAsyncResponse ? parameters.Length - 1 : parameterTypes.Length;
				for (int i = 0; i < paramLength; ++i)
					invokeParams[i] = NetworkInternal.DeserialiseObject(parameterTypes[i], reader);

				if (method.ReturnType == typeof(void))
				{
					if (HasAsyncResponse)
					{
						Type replyType = parameterTypes[parameterTypes.Length-1].GetGenericArguments()[0];
						invokeParams[invokeParams.Length - 1] = CreateDelegate(replyType, replyCallback);
					}
					method.Invoke(invokeInstance, invokeParams);
				}
				else
				{
					if (HasAsyncResponse)
					{
						Type replyType = parameterTypes[parameterTypes.Length-1].GetGenericArguments()[0];
						// If the method returns a value, that return value is the reply. Its async
						// callback is given a no-op so it cannot send a second reply.
						invokeParams[invokeParams.Length - 1] = CreateDelegate(replyType, (dummy1, dummy2) => {});
					}

					object methodReturnData = method.Invoke(invokeInstance, invokeParams);
					// A null return is reported with the declared return type so the reply can
					// still be serialised by type.
					replyCallback(methodReturnData, (methodReturnData == null) ? method.ReturnType : methodReturnData.GetType());
				}
			}
			catch (Exception e)
			{
				Debug.LogError("NetworkRPC: Exception invoking RPC " + MethodName + "\n" + e.ToString());
			}
		}

		/// <summary>
		/// The caller passes only the non-callback arguments. A no-op reply callback is appended
		/// when the method expects one.
		/// </summary>
		public void InvokeDirect(params object[] invokeParams)
		{
			if (HasAsyncResponse) 
			{
				object[] invokeParams2 = new object[invokeParams.Length+1];
				Array.Copy(invokeParams, invokeParams2, invokeParams.Length);
				Type replyType = parameterTypes[parameterTypes.Length - 1].GetGenericArguments()[0];
				invokeParams2[invokeParams.Length] = CreateDelegate(replyType, (dummy1, dummy2) => {});
				invokeParams = invokeParams2;
			}
			
			method.Invoke(invokeInstance, invokeParams);
		}

		private static Delegate CreateDelegate(Type paramType, Action<object, Type> innerAction)
		{
			Func<Action<object, Type>, Delegate> factory;
			if (replyDelegateFactory.TryGetValue(paramType, out factory))
				return factory(innerAction);
			throw new Exception("NetworkRPC: Could not create reply delegate for type " + paramType);
		}

		private static Dictionary<Type, Func<Action<object, Type>, Delegate>> replyDelegateFactory = new Dictionary<Type, Func<Action<object, Type>, Delegate>>();
		private MethodInfo method;
		private NetworkBehaviour invokeInstance;
		private Type[] parameterTypes;
		private ParameterInfo[] parameters;
	}

	public class RPCStat
	{
		public int callCount = 0;
		public int bytesSentOrReceived = 0;
	}
}
