using System;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
	#region CurrencyBaseSettings

	/// <summary>
	/// A CurrencyBaseSettings object
	/// </summary>
	[Serializable]
	public sealed class CurrencyBaseSettings
	{

		#region Constructor
		/// <summary>
		/// The strings start empty rather than null. UpdateRate starts at the UTC construction
		/// time, and UpdateSource starts false by default.
		/// </summary>
		public CurrencyBaseSettings()
		{
			ACodeBase = string.Empty;
			ServiceUrl = string.Empty;
			UpdateRate = DateTime.UtcNow;
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the ACodeBase
		/// </summary>
		/// <value>The ACodeBase.</value>
		public string ACodeBase { get; set; }

		/// <summary>
		/// Gets or sets the ServiceUrl
		/// </summary>
		/// <value>The ServiceUrl.</value>
		public string ServiceUrl { get; set; }

		/// <summary>
		/// Gets or sets the UpdateRate
		/// </summary>
		/// <value>The UpdateRate.</value>
		public DateTime UpdateRate { get; set; }

		/// <summary>
		/// Gets or sets the UpdateSource
		/// </summary>
		/// <value>The UpdateSource.</value>
		public bool UpdateSource { get; set; }

		#endregion
	}

	#endregion
}
