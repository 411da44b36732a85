namespace EvriRen.Modules.LanraVexNews.Tokens
{
    /// <summary>
    /// Base of the module's token replacers.
    /// </summary>
    public abstract class TokenReplacer
    {
    }
}
