namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Which date of an article a social post statistic records: the publish date of an article
    /// (15) or the start of an event (21), the codes the other posting paths write.
    /// </summary>
    public enum ContentDataType
    {
        publishondate = 15,
        event_utcstarttime = 21
    }
}
