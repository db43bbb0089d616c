// Stand-in for the Unity engine's Java bridge: AndroidJavaClass(name) calls the public static
// method of that name on the .NET class whose full name is `name` (stubs/NativeApp plays the
// native app), by reflection.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        private readonly Type m_Type;

        public AndroidJavaClass(string className)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                m_Type = assembly.GetType(className);
                if (m_Type != null)
                {
                    return;
                }
            }
            throw new Exception("java.lang.ClassNotFoundException: " + className);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)Invoke(methodName, args);
        }

        private object Invoke(string methodName, object[] args)
        {
            MethodInfo method = m_Type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                throw new Exception("java.lang.NoSuchMethodError: " + methodName);
            }
            return method.Invoke(null, args);
        }

        public void Dispose()
        {
        }
    }
}
