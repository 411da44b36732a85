using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// One row heading of the date-restriction price matrix: the name of the price row.
    /// </summary>
    [DataContract]
    public class yValue
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
