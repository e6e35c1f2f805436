/*
 * Delegate shapes for operations that report back through a trailing callback. Each takes zero to
 * three inputs. The Simple forms call back with nothing, and the AsyncAction forms pass a
 * TCallbackResult to the callback. Inputs are contravariant, and the result type is invariant.
 */
namespace Framework
{
	//--------------------------------------------------------------------------------------------------
	public delegate void AsyncActionSimple(System.Action callback);
	public delegate void AsyncActionSimple<in T1>(T1 arg1, System.Action callback);
	public delegate void AsyncActionSimple<in T1,in T2>(T1 arg1, T2 arg2, System.Action callback);
	public delegate void AsyncActionSimple<in T1,in T2, in T3>(T1 arg1, T2 arg2, T3 arg3, System.Action callback);
	public delegate void AsyncAction<TCallbackResult>(System.Action<TCallbackResult> callback);
	public delegate void AsyncAction<in T1, TCallbackResult>(T1 arg1, System.Action<TCallbackResult> callback);
	public delegate void AsyncAction<in T1,in T2, TCallbackResult>(T1 arg1, T2 arg2, System.Action<TCallbackResult> callback);
	public delegate void AsyncAction<in T1,in T2, in T3, TCallbackResult>(T1 arg1, T2 arg2, T3 arg3, System.Action<TCallbackResult> callback);
}
