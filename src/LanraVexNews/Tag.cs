/*
 * Plain data holders for tags: Tag carries an id and a name, and TagItem adds the owning portal id
 * and the creation time, which is the shape TagCloudController.GetTag returns. The properties only
 * store and return their backing fields, with no checks.
 */
using System;

namespace EvriRen.Modules.LanraVexNews
{
    public class Tag
    {
        private int _tagId;
        private string _name;


        public int TagId
        {
            get
            {
                return _tagId;
            }
            set
            {
                _tagId = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

    }

    public sealed class TagItem : Tag
    {
        private int _portalId;
        /// <summary>
        /// Holds DateTime.MinValue until it is set.
        /// </summary>
        private DateTime _dateCreated;

        public int PortalId
        {
            get
            {
                return _portalId;
            }
            set
            {
                _portalId = value;
            }

        }

        public DateTime DateCreated
        {
            get
            {
                return _dateCreated;
            }
            set
            {
                _dateCreated = value;
            }
        }
    }
}
