/*
 * Plain data classes that carry one link in several shapes. Link holds the full stored record,
 * with defaults set in its constructor. LinkTemp is a serializable editing form that keeps IDs,
 * type and target as string, byte and plain int values. LinkTempRevision pairs a LinkTemp with a
 * deleted flag. LinkLocale ties a link ID to one locale code, and LinkView is a serializable
 * subset of a link's fields with no IDs.
 */
using System;

namespace EvriRen.Modules.LanraVexNews
{
	public sealed class Link
	{
		private int _linkID;
		private int _portalID;
		private int _userID;
		private LinkType _type;
		private string _title;
		private string _description;
		private LinkTarget _target;
		private string _URL;
		private string _protocol;
		/// <summary>
		/// Nullable, so a link can hold no article or tab reference at all; LinkTemp stores the
		/// same two values as plain int instead.
		/// </summary>
		private int? _articleID;
		private string _existingArticleData;
		private int? _tabID;
		private bool _allLanguages;
		private int _position;
        private bool _visible;

		/// <summary>
		/// Sets the defaults for a new link: a custom link, the _self target, every language and
		/// visible. The other fields stay at 0 or null until they are set.
		/// </summary>
		public Link()
		{
			_type = LinkType.CustomLink;
			_target = LinkTarget._self;
            _allLanguages = true;
            _visible = true;
		}

		public int LinkID
		{
			get { return _linkID; }
			set { _linkID = value; }
		}

		public int PortalID
		{
			get { return _portalID; }
			set { _portalID = value; }
		}

		public int UserID
		{
			get { return _userID; }
			set { _userID = value; }
		}

		public LinkType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public LinkTarget Target
		{
			get { return _target; }
			set { _target = value; }
		}

		public string URL
		{
			get { return _URL; }
			set { _URL = value; }
		}

		public string Protocol
		{
			get { return _protocol; }
			set { _protocol = value; }
		}

		public int? ArticleID
		{
			get { return _articleID; }
			set { _articleID = value; }
		}

		public string ExistingArticleData
		{
			get { return _existingArticleData; }
			set { _existingArticleData = value; }
		}

		public int? TabID
		{
			get { return _tabID; }
			set { _tabID = value; }
		}

		public bool AllLanguages
		{
			get { return _allLanguages; }
			set { _allLanguages = value; }
		}

		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }
	}

	[Serializable()]
	public class LinkTemp
	{
		public LinkTemp()
		{
			// Starts with only the current edit culture selected, while a new Link defaults to all
			// languages.
			SelectedLocales = LanraVexNewsUtils.GetEditCultureCode();
            Visible = true;
		}

        public string LinkID { get; set; }
		/// <summary>
		/// Type and Target are raw bytes, so moving them into a Link needs a cast to LinkType and
		/// LinkTarget.
		/// </summary>
		public byte Type { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public byte Target { get; set; }
		public string URL { get; set; }
		public string Protocol { get; set; }
		/// <summary>
		/// Unset values read as 0 here, where the Link fields read as null.
		/// </summary>
		public int ArticleID { get; set; }
		public int Position { get; set; }

		public string SelectedLocalesText { get; set; }
		public string SelectedLocales { get; set; }
		public string ExistingArticleData { get; set; }
		public int TabID { get; set; }
		public bool InUseByOther { get; set; }
        public bool Visible { get; set; }
	}

	/// <summary>
	/// Keeps a deleted flag beside the link so a removed link can be marked instead of being
	/// dropped.
	/// </summary>
	public class LinkTempRevision
	{
		private LinkTemp _linkTemp;
		private bool _deleted;

		public LinkTemp LinkTemp
		{
			get { return _linkTemp; }
			set { _linkTemp = value; }
		}

		public bool Deleted
		{
			get { return _deleted; }
			set { _deleted = value; }
		}
	}

	/// <summary>
	/// Holds one link–locale pair, so a link shown in three locales needs three instances.
	/// </summary>
	public sealed class LinkLocale
	{
		private int _LinkID;
		private string _LocaleCode;

		public int LinkID
		{
			get { return _LinkID; }
			set { _LinkID = value; }
		}

		public string LocaleCode
		{
			get { return _LocaleCode; }
			set { _LocaleCode = value; }
		}
	}

	/// <summary>
	/// Carries only the display fields; there is no ID, position, portal or visibility.
	/// </summary>
	[Serializable()]
	public class LinkView
	{
		public LinkType Type { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public LinkTarget Target { get; set; }
		public string URL { get; set; }
		public string Protocol { get; set; }
		public int? ArticleID { get; set; }
		public int? TabID { get; set; }
		public string ExistingArticleDataXml { get; set; }
	}
}
