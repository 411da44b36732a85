namespace EvriRen.Modules.LanraVexNews.CustomFields
{
	/// <summary>
	/// A object for maintaining the last triggerd by list
	/// </summary>
	public sealed class CFLastTriggerdByList
	{
		#region Properties

		/// <summary>
		/// Gets or sets the TriggerdByCustomFieldID
		/// </summary>
		/// <value>The TriggerdByCustomFieldID.</value>
		public int TriggerdByCustomFieldID { get; set; }

		/// <summary>
		/// Gets or sets the TriggerdBySelectedValue
		/// </summary>
		/// <value>The TriggerdBySelectedValue.</value>
		public int TriggerdBySelectedValue { get; set; }

		/// <summary>
		/// Gets or sets the TriggerdBySelectedValues
		/// </summary>
		/// <value>The TriggerdBySelectedValues.</value>
		public string TriggerdBySelectedValues { get; set; }

		/// <summary>
		/// Gets or sets the TriggeredCustomFieldID
		/// </summary>
		/// <value>The TriggeredCustomFieldID.</value>
		public int TriggeredCustomFieldID { get; set; }

		/// <summary>
		/// Gets or sets the CustomFieldTypeID
		/// </summary>
		/// <value>The CustomFieldTypeID.</value>
		public int CustomFieldTypeID { get; set; }

		#endregion
	}
}
