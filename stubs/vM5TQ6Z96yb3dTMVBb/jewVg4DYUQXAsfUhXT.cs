// Stand-in for the obfuscator's runtime start call that the module's constructors make (plain
// stand-in): the source holds nothing that it would set up, so the call does nothing.
namespace vM5TQ6Z96yb3dTMVBb
{
    public static class jewVg4DYUQXAsfUhXT
    {
        public static void elcekNPzIlZf9()
        {
        }
    }
}
