/*
 * Carries whether a recurring event exists and its summary text.
 */
namespace EvriRen.Modules.LanraVexNews.Events
{
    public sealed class RecurringEventSummary
    {
        public bool Exists { get; set; }
        public string Summary { get; set; }
    }
}
