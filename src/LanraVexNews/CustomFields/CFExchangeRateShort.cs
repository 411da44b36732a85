using System;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
	#region CFExchangeRateShort

	/// <summary>
	/// A CFExchangeRateShort object
	/// </summary>
	[Serializable]
	public sealed class CFExchangeRateShort
	{
		#region Properties

		/// <summary>
		/// Gets or sets the Unit
		/// </summary>
		/// <value>The Unit.</value>
		public int Unit { get; set; }

		/// <summary>
		/// Gets or sets the ExchangeRate
		/// </summary>
		/// <value>The ExchangeRate.</value>
		public decimal ExchangeRate { get; set; }

		/// <summary>
		/// Gets or sets the DisplayFormat
		/// </summary>
		/// <value>The DisplayFormat.</value>
		public string DisplayFormat { get; set; }

		#endregion
	}

	#endregion
}
