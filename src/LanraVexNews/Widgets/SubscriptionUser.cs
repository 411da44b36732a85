/*
 * Holds one subscriber record for a portal as plain settable properties: name, email, creation
 * time, IP address, approval flag, hash and locale code.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using EvriRen.Modules.LanraVexNews.Utilities;

namespace EvriRen.Modules.LanraVexNews.Widgets
{
    public class SubscriptionUser
    {
        public int Id { get; set; }
        public int PortalID { get; set; }
        /// <summary>
        /// Nullable, so a record may have no DNNUserID.
        /// </summary>
        public int? DNNUserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public string IPAddress { get; set; }
        public bool Approved { get; set; }
        public string Hash { get; set; }
        public string LocaleCode { get; set; }
    }
}
