/*
 * Declares an internal class whose Initialize method, static constructor and instance constructor
 * all have empty bodies.
 */
using System.Runtime.CompilerServices;
using RuntimeSupport;
namespace RuntimeSupport
{
  internal class RuntimeInitializer
  {
    private static bool initialized = false;
    internal static void Initialize()
    {
    }

    static RuntimeInitializer()
    {
    }

    public RuntimeInitializer()
    {
    }
  }
}
