using System;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
	#region LocaleCurrencyItem

	/// <summary>
	/// A LocaleCurrencyItem object
	/// </summary>
	[Serializable]
	public sealed class LocaleCurrencyItem
	{

		#region Properties

		/// <summary>
		/// Gets or sets the ACodeBase
		/// </summary>
		/// <value>The ACodeBase.</value>
		public string ACodeBase { get; set; }

		/// <summary>
		/// Gets or sets the ACode
		/// </summary>
		/// <value>The ACode.</value>
		public string ACode { get; set; }

		/// <summary>
		/// Gets or sets the LocaleName
		/// </summary>
		/// <value>The LocaleName.</value>
		public string LocaleName { get; set; }

		/// <summary>
		/// Gets or sets the DisplayFormat
		/// </summary>
		/// <value>The DisplayFormat.</value>
		public string DisplayFormat { get; set; }

		#endregion
	}

	#endregion
}
