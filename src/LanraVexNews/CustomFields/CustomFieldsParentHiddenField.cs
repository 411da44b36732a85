using System;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
	#region CustomFieldsParentHiddenField

	/// <summary>
	/// A CustomFieldsParentHiddenField object
	/// </summary>
	[Serializable]
	public sealed class CustomFieldsParentHiddenField
	{
		#region Properties

		/// <summary>
		/// Gets or sets the CustomFieldID
		/// </summary>
		/// <value>The CustomFieldID.</value>
		public int CustomFieldID { get; set; }

		/// <summary>
		/// Gets or sets the SelectedValue
		/// </summary>
		/// <value>The SelectedValue.</value>
		public int SelectedValue { get; set; }

		/// <summary>
		/// Gets or sets the SelectedValues
		/// </summary>
		/// <value>The SelectedValues.</value>
		public String SelectedValues { get; set; }

		/// <summary>
		/// Gets or sets the CustomFieldTypeID
		/// </summary>
		/// <value>The CustomFieldTypeID.</value>
		public int CustomFieldTypeID { get; set; }
		#endregion
	}

	#endregion
}
