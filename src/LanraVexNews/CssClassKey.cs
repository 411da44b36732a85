/*
 * Holds one CSS class name for event unregistration, assigned once in the static constructor.
 */
namespace EvriRen.Modules.LanraVexnews
{
    public static class CssClassKey
    {
        public static string Event_Unregister_Class;

        static CssClassKey()
        {
            Event_Unregister_Class = "unregistered_from_event";
        }
    }
}
