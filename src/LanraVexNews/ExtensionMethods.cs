/*
 * Adds two extension helpers: a reflection check for a public method by name on an object's
 * runtime type, and Append, which lazily concatenates params items after a sequence.
 */
using System.Collections.Generic;
using System.Linq;

using System.Reflection;



namespace EvriRen.Modules.LanraVexNews
{
    public static class ExtensionMethods
    {


        /// <summary>
        /// A null object throws on GetType.
        /// </summary>
        public static bool HasMethod(this object objectToCheck, string methodName)
        {
            var type = objectToCheck.GetType();
            return type.GetMethod(methodName) != null;
        }

     

            public static IEnumerable<T> Append<T>(this IEnumerable<T> source,
                                         params T[] item)
            {
                return source.Concat(item);
            }
        
    }
}
