// Stand-in for Unity's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass): a Java class
// name is resolved to the C# class of the same full name in stubs/Android (the phone's Java side),
// and its members are reached by reflection.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        protected readonly Type m_Class;
        internal readonly object m_Object;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_Class = _Resolve(className);
            m_Object = Activator.CreateInstance(m_Class, _Unwrap(args));
        }

        internal AndroidJavaObject(object javaObject)
        {
            m_Object = javaObject;
            m_Class = javaObject.GetType();
        }

        protected AndroidJavaObject(Type javaClass) { m_Class = javaClass; }

        internal static Type _Resolve(string className)
        {
            Type type = typeof(AndroidJavaObject).Assembly.GetType(className);
            if (type == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
            return type;
        }

        private static object[] _Unwrap(object[] args)
        {
            object[] result = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
                result[i] = args[i] is AndroidJavaObject ? ((AndroidJavaObject)args[i]).m_Object : args[i];
            return result;
        }

        private static T _Wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return value == null ? default(T) : (T)(object)new AndroidJavaObject(value);
            return (T)value;
        }

        private object _Invoke(string methodName, object[] args)
        {
            foreach (MethodInfo m in m_Class.GetMethods(Members))
                if (m.Name == methodName && m.GetParameters().Length == args.Length)
                    return m.Invoke(m.IsStatic ? null : m_Object, _Unwrap(args));
            throw new Exception("java.lang.NoSuchMethodError: " + methodName);
        }

        private object _Get(string fieldName)
        {
            FieldInfo field = m_Class.GetField(fieldName, Members);
            if (field != null) return field.GetValue(field.IsStatic ? null : m_Object);
            PropertyInfo property = m_Class.GetProperty(fieldName, Members);
            if (property == null) throw new Exception("java.lang.NoSuchFieldError: " + fieldName);
            return property.GetValue(property.GetMethod.IsStatic ? null : m_Object);
        }

        public void Call(string methodName, params object[] args) { _Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return _Wrap<T>(_Invoke(methodName, args)); }
        public T Get<T>(string fieldName) { return _Wrap<T>(_Get(fieldName)); }
        public T GetStatic<T>(string fieldName) { return _Wrap<T>(_Get(fieldName)); }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, which releases the Java reference.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(_Resolve(className)) { }
    }
}
