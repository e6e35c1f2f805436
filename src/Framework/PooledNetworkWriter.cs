using System;

namespace Framework
{
	/// <summary>
	/// Network writer that can be pooled for faster allocation / less gc.
	/// </summary>
	public class PooledNetworkWriter : NetworkWriter, IObjectPoolItem, IDisposable
	{
		public static PooledNetworkWriter Get()
		{
			return NetworkInternal.GetNetworkWriter();
		}

		public static void Free(PooledNetworkWriter networkWriter)
		{
			NetworkInternal.FreeNetworkWriter(networkWriter);
		}

		#region IObjectPoolItem members
		/// <summary>
		/// Rewinds the write position to zero so a reused writer starts empty. The old bytes stay
		/// in the buffer until they are overwritten.
		/// </summary>
		public void PoolReset()
		{
			SeekZero();
		}
		#endregion

		#region IDisposable members
		/// <summary>
		/// Lets a writer be used in a using block. It returns the writer to the pool, so the writer
		/// must not be touched after it is disposed.
		/// </summary>
		public void Dispose()
		{
			Free(this);
		}
		#endregion
    }
}
