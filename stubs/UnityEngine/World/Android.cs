// Stand-in for the Unity engine: the Java bridge of Android, with no Java behind it (calls do nothing and
// answer default values; a call that returns a Java object answers a blank one, as on a device where the
// plug-in is present but has nothing to report).
using System;

namespace UnityEngine
{
#pragma warning disable CS8981
    public struct jvalue { }
#pragma warning restore CS8981

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Blank<T>(); }
        public T Get<T>(string fieldName) { return Blank<T>(); }
        public IntPtr GetRawObject() { return IntPtr.Zero; }
        public IntPtr GetRawClass() { return IntPtr.Zero; }
        public void Dispose() { }

        internal static T Blank<T>()
        {
            if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass("");
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return Blank<T>(); }
        public T GetStatic<T>(string fieldName) { return Blank<T>(); }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { return 0; }
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
        public static IntPtr ExceptionOccurred() { return IntPtr.Zero; }
        public static void ExceptionDescribe() { }
        public static void ExceptionClear() { }
        public static void DeleteLocalRef(IntPtr obj) { }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID<ReturnType>(IntPtr jclass, string methodName, object[] args, bool isStatic) { return IntPtr.Zero; }
        public static ArrayType ConvertFromJNIArray<ArrayType>(IntPtr array) { return default(ArrayType); }
    }
}
