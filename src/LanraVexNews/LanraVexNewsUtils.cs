using System.Threading;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Small helpers of the module's edit forms.
    /// </summary>
    public static class LanraVexNewsUtils
    {
        /// <summary>
        /// The culture that content is being edited in: the culture of the current request.
        /// </summary>
        public static string GetEditCultureCode()
        {
            return Thread.CurrentThread.CurrentCulture.Name;
        }
    }
}
