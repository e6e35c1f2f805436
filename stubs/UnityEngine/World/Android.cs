// Stand-in for the Unity engine: the Java bridge of Android, with no Java behind it. A call or field read
// answers what the host set for that Java class and member (AndroidJavaBridge.SetAnswer), else a default
// value (a call that returns a Java object answers a blank one, as on a device where the plug-in is
// present but has nothing to report); every one is recorded for the host to read (AndroidJavaBridge.Calls).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
#pragma warning disable CS8981
    public struct jvalue { }
#pragma warning restore CS8981

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        /// <summary>The Java class that the object was made as ("" for a blank answer).</summary>
        public string className { get; private set; }

        public void Call(string methodName, params object[] args) { AndroidJavaBridge.Answer<object>(this, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return AndroidJavaBridge.Answer<T>(this, methodName, args); }
        public T Get<T>(string fieldName) { return AndroidJavaBridge.Answer<T>(this, fieldName, new object[0]); }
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

        public void CallStatic(string methodName, params object[] args) { AndroidJavaBridge.Answer<object>(this, methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return AndroidJavaBridge.Answer<T>(this, methodName, args); }
        public T GetStatic<T>(string fieldName) { return AndroidJavaBridge.Answer<T>(this, fieldName, new object[0]); }
    }

    /// <summary>What the Java side answers, as the host sets it, and what it was asked.</summary>
    public static class AndroidJavaBridge
    {
        /// <summary>A method called or a field read on a Java object or class, with its arguments.</summary>
        public struct JavaCall
        {
            public AndroidJavaObject target;
            public string member;
            public object[] args;
        }

        static readonly object s_Lock = new object();
        static readonly List<JavaCall> s_Calls = new List<JavaCall>();
        static readonly Dictionary<string, Func<AndroidJavaObject, object[], object>> s_Answers = new Dictionary<string, Func<AndroidJavaObject, object[], object>>();

        /// <summary>Every call and field read so far, in order.</summary>
        public static JavaCall[] Calls { get { lock (s_Lock) return s_Calls.ToArray(); } }

        /// <summary>Sets what a method or field of the Java class answers, from the object (or class) and the
        /// arguments; null goes back to the default.</summary>
        public static void SetAnswer(string className, string member, Func<AndroidJavaObject, object[], object> answer)
        {
            lock (s_Lock)
            {
                if (answer == null) s_Answers.Remove(className + "." + member);
                else s_Answers[className + "." + member] = answer;
            }
        }

        public static void ClearCalls() { lock (s_Lock) s_Calls.Clear(); }

        internal static T Answer<T>(AndroidJavaObject target, string member, object[] args)
        {
            Func<AndroidJavaObject, object[], object> answer;
            lock (s_Lock)
            {
                s_Calls.Add(new JavaCall { target = target, member = member, args = args });
                s_Answers.TryGetValue(target.className + "." + member, out answer);
            }
            return answer != null ? (T)answer(target, args) : AndroidJavaObject.Blank<T>();
        }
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
