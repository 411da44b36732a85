/*
 * Opens SQL connections from the platform's connection string and builds the owner-and-qualifier
 * prefix for database object names. Both parts come from the default data provider's databaseOwner
 * and objectQualifier attributes. Each is read once, cached in a static field and given a trailing
 * dot or underscore when it lacks one. GetObjectOwner also fills the qualifier cache while that
 * cache is still empty.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework.Providers;

namespace EvriRen.Modules.LanraVexNews
{
    public static class QuasaRiaConnectionManager
    {
        private static string _ObjectOwner;
        private static string _ObjectQualifier;

        /// <summary>
        /// The connection comes back already open; the caller owns it and must dispose it, as
        /// SchedulerHelper does with a using block.
        /// </summary>
        public static SqlConnection GetDBConnection()
        {
            var SqlConn = new SqlConnection(Config.GetConnectionString());
            SqlConn.Open();

            return SqlConn;
        }

        /// <summary>
        /// Returns the qualifier alone, with its trailing underscore but without the owner.
        /// </summary>
        public static string dbObjectQualifier()
        {
            return GetObjectQualifier();
        }

        public static string GetOwnerAndQualifier()
        {
            // A non-empty owner ends with a dot and a non-empty qualifier with an underscore, so an
            // owner of "dbo" and qualifier "dnn" give "dbo.dnn_", and no owner gives "dnn_".
            return GetObjectOwner() + GetObjectQualifier();
        }

        private static string GetObjectQualifier()
        {
            // A null cache triggers a read. An absent attribute gives null, which is stored and
            // forces a fresh read on the next call, while an empty attribute is cached as empty.
            if (_ObjectQualifier == null)
            {
                ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
                Provider objProvider = (Provider)_providerConfiguration.Providers[_providerConfiguration.DefaultProvider];

                string _objectQualifier = objProvider.Attributes["objectQualifier"];
                if (!String.IsNullOrEmpty(_objectQualifier) && !_objectQualifier.EndsWith("_"))
                {
                    _objectQualifier += "_";
                }

                _ObjectQualifier = _objectQualifier;
            }
            return _ObjectQualifier;
        }

        private static string GetObjectOwner()
        {
            if (_ObjectOwner == null)
            {
                ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
                Provider objProvider = (Provider)_providerConfiguration.Providers[_providerConfiguration.DefaultProvider];

                string _owner = objProvider.Attributes["databaseOwner"];
                if (!string.IsNullOrEmpty(_owner) && !_owner.EndsWith("."))
                {
                    _owner += ".";
                }

                _ObjectOwner = _owner;

                // Fills the qualifier cache by the same rules as GetObjectQualifier, so the order
                // in which the two are first called does not change either result.
                if (_ObjectQualifier == null)
                {
                    string _objectQualifier = objProvider.Attributes["objectQualifier"];
                    if (!String.IsNullOrEmpty(_objectQualifier) && !_objectQualifier.EndsWith("_"))
                    {
                        _objectQualifier += "_";
                    }

                    _ObjectQualifier = _objectQualifier;
                }
            }

            return _ObjectOwner;
        }
    }
}
