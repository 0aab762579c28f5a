// Stands in for Unity's Android bridge: AndroidJavaClass and AndroidJavaObject reach the stand-in class in stubs/Android by reflection.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal object target;
        internal Type type;

        internal AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) { Invoke(target, methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(target, methodName, args)); }
        public T CallStatic<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(null, methodName, args)); }

        object Invoke(object on, string methodName, object[] args)
        {
            BindingFlags flags = BindingFlags.Public | (on == null ? BindingFlags.Static : BindingFlags.Instance);
            // Picks the first public method with that name and argument count, ignoring argument
            // types; Unity matches the Java method by its signature.
            MethodInfo m = type.GetMethods(flags).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == args.Length);
            if (m == null) throw new MissingMethodException(type.FullName, methodName);
            return m.Invoke(on, args);
        }

        static T Wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return value == null ? default(T) : (T)(object)new AndroidJavaObject { target = value, type = value.GetType() };
            return (T)value;
        }

        public void Dispose() { target = null; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            type = typeof(AndroidJavaClass).Assembly.GetType(className);
            if (type == null) throw new TypeLoadException("java class not found: " + className);
        }
    }
}
