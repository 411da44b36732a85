#define TRACE
using System;
using System.Reflection;

namespace ProxyDelegates
{
    internal class DelegateResolver
    {
        /// <summary>
        /// Resolves a type from the offset token. Each of its fields then gets a delegate of that
        /// type, bound to a method whose token is the field's token plus the offset.
        /// </summary>
        internal static void InitializeDelegates(int typeToken)
        {
            Type type = module.ResolveType(33554432 + typeToken);
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo fieldInfo in fields)
            {
                MethodInfo methodInfo = (MethodInfo)module.ResolveMethod(fieldInfo.MetadataToken + 100663296);
                // SetValue with a null target only works for static fields. An instance field on
                // the type would throw here.
                fieldInfo.SetValue(null, (MulticastDelegate)Delegate.CreateDelegate(type, methodInfo));
            }
        }

        static DelegateResolver()
        {
            // Everything is resolved against this assembly's own manifest module, so the tokens
            // only hold for this build.
            module = typeof(DelegateResolver).Assembly.ManifestModule;
        }

        internal static Module module;

        internal delegate void ObjectCallback(object o);
    }
}
