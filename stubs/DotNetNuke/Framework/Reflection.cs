// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;

namespace DotNetNuke.Framework
{
    public class Reflection
    {
        /// <summary>The named type from the loaded assemblies; null when none has it and errors are ignored.</summary>
        public static Type CreateType(string typeName, bool ignoreErrors)
        {
            Type type = Type.GetType(typeName);
            if (type == null)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            if (type == null && !ignoreErrors)
            {
                throw new TypeLoadException("Type " + typeName + " not found");
            }
            return type;
        }
    }
}
