using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// One column heading of the date-restriction price matrix: the date (Value) until which the
    /// column's prices apply. DateRestrictionPayment enables the column whose date is still ahead.
    /// </summary>
    [DataContract]
    public class xValue
    {
        private bool _enabled;

        [DataMember(Name = "value")]
        public string Value { get; set; }

        public void EnableColumn()
        {
            _enabled = true;
        }

        public bool IsEnabled()
        {
            return _enabled;
        }
    }
}
