// Stand-in for the Unity engine's Android bridge: each call is printed and plain values come back.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Host side: every method called through the bridge, in order.</summary>
        public static System.Collections.Generic.List<string> calls = new System.Collections.Generic.List<string>();
        public string className;
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Console.WriteLine("[Android] new " + className + "(" + string.Join(", ", args) + ")");
        }
        public void Call(string method, params object[] args)
        {
            calls.Add(method);
            Console.WriteLine("[Android] " + className + "." + method + "(" + string.Join(", ", args.Select(a => a is AndroidJavaObject o ? o.className : a)) + ")");
        }
        public T Call<T>(string method, params object[] args) { Call(method, args); return plain<T>(method); }
        public T GetStatic<T>(string field) { Console.WriteLine("[Android] " + className + "." + field); return plain<T>(field); }
        public T CallStatic<T>(string method, params object[] args) { Call(method, args); return plain<T>(method); }
        /// <summary>
        /// Call&lt;T&gt;, CallStatic&lt;T&gt; and GetStatic&lt;T&gt; return the member's name for a
        /// string, a new object named after it for an AndroidJavaObject type, and default
        /// otherwise; Unity returns the Java side's value.
        /// </summary>
        static T plain<T>(string name)
        {
            if (typeof(T) == typeof(string)) return (T)(object)name;
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)Activator.CreateInstance(typeof(T), name, new object[0]);
            return default;
        }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
