using System;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
	#region CFFileUploadInfo

	/// <summary>
	/// A CFFileUploadInfo object
	/// </summary>
	[Serializable]
	public sealed class CFFileUploadInfo
	{
		#region Properties

		/// <summary>
		/// Gets or sets the ArticleID
		/// </summary>
		/// <value>The ArticleID.</value>
		public int ArticleID { get; set; }

		/// <summary>
		/// Gets or sets the FileName
		/// </summary>
		/// <value>The FileName.</value>
		public string FileName { get; set; }

		#endregion
	}

	#endregion
}
