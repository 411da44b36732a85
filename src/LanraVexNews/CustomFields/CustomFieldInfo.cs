using System;
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
	#region CustomFieldInfo

	/// <summary>
	/// A custom field object
	/// </summary>
	[Serializable]
	public sealed class CustomFieldInfo
	{
		#region Vars

		/// <summary>
		/// Null means not yet resolved; the property getter fills it from Options on first read,
		/// and the setter can preset it.
		/// </summary>
		private MultiElementSearchViewType? _MultiElementSearchViewType;
		/// <summary>
		/// Each lookup dictionary below is created on first use and is keyed by a prefix, the
		/// lookup arguments and the locale code. Each stored list is returned as is on later calls,
		/// and setting a dictionary to null makes the next call reload from the database.
		/// </summary>
		public Dictionary<string, List<CFMultiElementInfo>> _ElementsByParentId;
		public Dictionary<string, List<CFMultiElementInfo>> _ElementsByManyParent;
		public Dictionary<string, List<CFMultiElementInfo>> _ChildeElementsByParentId;
		public Dictionary<string, List<CFMultiElementInfo>> _ChildeElementsByManyParent;
		public Dictionary<string, List<CFMultiElementInfo>> _MultiControlElements_SingleValue;
		public Dictionary<string, List<CFMultiElementInfo>> _MultiControlElements_MultiValue;
		public Dictionary<string, List<CFMultiElementInfo>> _MultiControlElements_MultiParents_MultiValue;
		public Dictionary<string, List<CfOrderByItem>> _OrderByItems;
		public Modules.LanraVexNews.Authors.AuthorsAndGroups _AuthorsAndGroups;
		public Dictionary<string, List<EvriRen.Modules.LanraVexNews.Categories.Category>> _CategoryList;
		public Dictionary<string, List<CFMultiElementInfo>> _Elements;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the CustomFieldID
		/// </summary>
		/// <value>The CustomFieldID.</value>
		public int CustomFieldID { get; set; }

		/// <summary>
		/// Gets the CFControlType
		/// </summary>
		/// <value>The CFControlType.</value>
		public CFControlType CFControlType
		{
			// A plain cast, so an id with no matching enum member gives an unnamed value and falls
			// to the default branch of any switch.
			get
			{
				return (CFControlType)ControlTypeID;
			}
		}

		/// <summary>
		/// Gets or sets the ControlTypeID
		/// </summary>
		/// <value>The ControlTypeID.</value>
		public int ControlTypeID { get; set; }

		/// <summary>
		/// Gets or sets the IsChilde
		/// </summary>
		/// <value>The IsChilde.</value>
		public bool IsChilde { get; set; }

		/// <summary>
		/// Gets or sets the IsParent
		/// </summary>
		/// <value>The IsParent.</value>
		public bool IsParent { get; set; }

		/// <summary>
		/// Gets or sets the ParentList
		/// </summary>
		/// <value>The ParentList.</value>
		public string ParentList { get; set; }

		/// <summary>
		/// Gets or sets the RangeSource
		/// </summary>
		/// <value>The RangeSource.</value>
		public bool? RangeSource { get; set; }

		/// <summary>
		/// Gets or sets the Token
		/// </summary>
		/// <value>The Token.</value>
		public string Token { get; set; }

		/// <summary>
		/// Gets or sets the ShowLabel
		/// </summary>
		/// <value>The ShowLabel.</value>
		public bool ShowLabel { get; set; }

		/// <summary>
		/// Gets or sets the LabelValue
		/// </summary>
		/// <value>The LabelValue.</value>
		public string LabelValue { get; set; }

		/// <summary>
		/// Gets or sets the LabelHelp
		/// </summary>
		/// <value>The LabelHelp.</value>
		public string LabelHelp { get; set; }

		/// <summary>
		/// Gets or sets the FromValue
		/// </summary>
		/// <value>The FromValue.</value>
		public string FromValue { get; set; }

		/// <summary>
		/// Gets or sets the ToValue
		/// </summary>
		/// <value>The ToValue.</value>
		public string ToValue { get; set; }

		/// <summary>
		/// Gets or sets the ValidationType
		/// </summary>
		/// <value>The ValidationType.</value>
		public int ValidationType { get; set; }

		/// <summary>
		/// Gets or sets the DisplayFormat
		/// </summary>
		/// <value>The DisplayFormat.</value>
		public string DisplayFormat { get; set; }

		/// <summary>
		/// Gets or sets the Options
		/// </summary>
		/// <value>The Options.</value>
		public System.Xml.Linq.XDocument Options { get; set; }

		/// <summary>
		/// Gets or sets the ValidationFocusOnError
		/// </summary>
		/// <value>The ValidationFocusOnError.</value>
		public bool ValidationFocusOnError { get; set; }
		/// <summary>
		/// Options stays null until it is set, so the view type falls back to Default unless
		/// Options is set before the first read.
		/// </summary>
		public CustomFieldInfo()
		{
			_MultiElementSearchViewType = null;
			ValidationFocusOnError = false;
			Options = null;
		}
		public MultiElementSearchViewType MultiElementSearchViewType
		{
			// The resolved value is stored on first read, so changing Options afterwards has no
			// effect until the setter overwrites it.
			get
			{
				if (_MultiElementSearchViewType != null) { return _MultiElementSearchViewType.Value; }
				// Options needs a root element here; a missing MultiElementSearchView or
				// MultiElementSearchViewType node gives Default.
				if (
						Options != null
						&& Options.Root.Element("MultiElementSearchView") != null
						&& Options.Root.Element("MultiElementSearchView").Element("MultiElementSearchViewType") != null
					)
				{
					// The text "0" maps to Dropdown and "1" maps to MultiselectDropdown. Any other
					// text, including an empty one, maps to Default.
					if (Options.Root.Element("MultiElementSearchView").Element("MultiElementSearchViewType").Value == "0")
					{
						_MultiElementSearchViewType = MultiElementSearchViewType.Dropdown;
					}
					else if (Options.Root.Element("MultiElementSearchView").Element("MultiElementSearchViewType").Value == "1")
					{
						_MultiElementSearchViewType = MultiElementSearchViewType.MultiselectDropdown;
					}
					else
					{
						_MultiElementSearchViewType = MultiElementSearchViewType.Default;
					}
				}
				else
				{
					_MultiElementSearchViewType = MultiElementSearchViewType.Default;
				}
				return _MultiElementSearchViewType.Value;
			}
			set
			{
				_MultiElementSearchViewType = value;
			}
		}
		#endregion


		#region RangeMinMax

		/// <summary>
		/// Gets or sets RangeMinMax
		/// </summary>
		/// <value>The RangeMinMax.</value>
		public RangeMinMax _RangeMinMax { get; set; }

		/// <summary>
		/// The database Column where Data is stored e.g "FieldDateTime"
		/// </summary>
		private string GetDBColumnName
		{
			get
			{
				// Only range-capable types map to a column. Decimal and Money share the same
				// column.
				switch (CFControlType)
				{
					case EvriRen.Modules.LanraVexNews.CFControlType.Integer:
						return "FieldInteger";

					case EvriRen.Modules.LanraVexNews.CFControlType.DateTimePicker:
						return "FieldDateTime";

					case EvriRen.Modules.LanraVexNews.CFControlType.Decimal:
					case EvriRen.Modules.LanraVexNews.CFControlType.Money:
						return "FieldDecimal";

					// Any other control type gives an empty column name, and that is passed on
					// unchanged to the min/max query.
					default:
						return "";
				}
			}
		}

		/// <summary>
		/// Gets the Min and Max value
		/// </summary>
		/// <param name="portalSettings"></param>
		/// <param name="newsModuleId"></param>
		/// <returns></returns>
		public RangeMinMax MinMaxValue(DotNetNuke.Entities.Portals.PortalSettings portalSettings,
			                           SearchController.SearchSettings searchSettings,
			                           int newsModuleId,
			                           DotNetNuke.Entities.Users.UserInfo userInfo,
			                           int userDnnId,
			                           int groupDnnId,
									   DateTime? startDate,
			                           int queryStringLoadFieldsTemplateId)
		{
			// The first result is kept for the life of this object, so later calls return it even
			// if the portal, search settings, user, group, start date or template arguments
			// differ.
			if (_RangeMinMax != null) { return _RangeMinMax; }
			_RangeMinMax = CustomFieldsDB.GetCustomFieldMinMaxValue(portalSettings, CustomFieldID, GetDBColumnName, searchSettings, newsModuleId, userInfo, userDnnId, groupDnnId, startDate, queryStringLoadFieldsTemplateId);
			return _RangeMinMax;
		}

		#endregion


		#region GetElementsFromTable_Loc_By_ControlTypeId_And_FieldsTemplateId_Single_Multi
		/// <summary>
		/// Gets the elements of Multi element Checkbox, Radio Button, Drop Down, List Box
		/// </summary>
		/// <param name="fieldsTemplateId"></param>
		/// <param name="fieldElementId"></param>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		public List<CFMultiElementInfo> MultiControlElementsByParent(int fieldsTemplateId, int fieldElementId, string localeCode)
		{
			// The parameter order is swapped here: the private overload takes the element id first
			// and the template id second.
			return MultiControlElementsByParent(fieldElementId, fieldsTemplateId, string.Empty, localeCode);
		}
		/// <summary>
		/// Gets the elements of Multi element Checkbox, Radio Button, Drop Down, List Box
		/// </summary>
		/// <param name="fieldsTemplateId"></param>
		/// <param name="parentList"></param>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		public List<CFMultiElementInfo> MultiControlElementsByParent(int fieldsTemplateId, string parentList, string localeCode)
		{
			return MultiControlElementsByParent(0, fieldsTemplateId, parentList, localeCode);
		}

		/// <summary>
		/// Gets the elements of Multi element Checkbox, Radio Button, Drop Down, List Box
		/// </summary>
		/// <param name="fieldElementId">The FieldElementId</param>
		/// <param name="fieldsTemplateId">The FieldsTemplateId</param>
		/// <param name="parentList">The ParentList</param>
		/// <param name="localeCode">The LocaleCode</param>
		/// <returns>List of CFMultiElementInfo</returns>
		private List<CFMultiElementInfo> MultiControlElementsByParent(int fieldElementId, int fieldsTemplateId, string parentList, string localeCode)
		{
			// An element id of 0 selects lookup by the parentList string. Any other id selects
			// lookup by that single parent element.
			if (fieldElementId == 0)
			{
				if (_ElementsByManyParent == null)
				{
					_ElementsByManyParent = new Dictionary<string, List<CFMultiElementInfo>>();
				}
				// The template id is not part of the key, so a second call with the same
				// parentList and locale but a different template returns the first template's
				// list. Example: parentList "3,5" and locale "en-US" give
				// "MultiControlElementsByParent3,5en-US".
				string m_key = "MultiControlElementsByParent" + parentList + localeCode;
				if (_ElementsByManyParent.ContainsKey(m_key))
				{
					return _ElementsByManyParent[m_key]; 
				}
				else
				{
					// 0 is passed as the element id so the database lookup filters by parentList.
					var m_list = CustomFieldsDB.GetMultiControlsElementsByParent(CustomFieldID, 0, ControlTypeID, fieldsTemplateId, parentList, localeCode);
					_ElementsByManyParent.Add(m_key, m_list);
					return m_list;
				}
			}
			else
			{
				if (_ElementsByParentId == null)
				{
					_ElementsByParentId = new Dictionary<string, List<CFMultiElementInfo>>();
				}
				// As above, the template id is not part of the key. Example: element 42 and
				// "de-DE" give "MultiControlElementsByParent42de-DE".
				string key = "MultiControlElementsByParent" + fieldElementId.ToString() + localeCode;
				if (_ElementsByParentId.ContainsKey(key))
				{
					return _ElementsByParentId[key];
				}
				else
				{
					// An empty parent list is passed so the lookup filters by the single element
					// id.
					var ans = CustomFieldsDB.GetMultiControlsElementsByParent(CustomFieldID, fieldElementId, ControlTypeID, fieldsTemplateId, string.Empty, localeCode);
					_ElementsByParentId.Add(key, ans);
					return ans;
				}
			}
		}

		/// <summary>
		/// Gets the elements of Multi element Checkbox, Radio Button, Drop Down, List Box
		/// </summary>
		/// <param name="parentElementsList"></param>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		public List<CFMultiElementInfo> MultiControlChildeElements(string parentElementsList, string localeCode)
		{
			return MultiControlChildeElements(0, parentElementsList, localeCode);
		}

		/// <summary>
		/// Gets the elements of Multi element Checkbox, Radio Button, Drop Down, List Box
		/// </summary>
		/// <param name="parentElementId"></param>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		public List<CFMultiElementInfo> MultiControlChildeElements(int parentElementId, string localeCode)
		{
			return MultiControlChildeElements(parentElementId, string.Empty, localeCode);
		}

		/// <summary>
		/// Gets the elements of Multi element Checkbox, Radio Button, Drop Down, List Box
		/// </summary>
		/// <param name="parentElementId"></param>
		/// <param name="parentElementsList"></param>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		private List<CFMultiElementInfo> MultiControlChildeElements(int parentElementId, string parentElementsList, string localeCode)
		{
			// A parent id of 0 selects lookup by the comma-style parent list. Any other id selects
			// lookup by that single parent.
			if (parentElementId == 0)
			{
				if (_ChildeElementsByManyParent == null)
				{
					_ChildeElementsByManyParent = new Dictionary<string, List<CFMultiElementInfo>>();
				}
				// The key is the prefix, the raw list text and the locale. The same ids in a
				// different order or spacing produce a separate cache entry and a separate query.
				string keyList = "MultiControlChildeElements" + parentElementsList + localeCode;
				if (_ChildeElementsByManyParent.ContainsKey(keyList))
				{
					return _ChildeElementsByManyParent[keyList];
				}
				else
				{
					var ansbylist = CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDList(0, CustomFieldID, localeCode, parentElementsList);
					_ChildeElementsByManyParent.Add(keyList, ansbylist);
					return ansbylist;
				}
			}
			else
			{
				if (_ChildeElementsByParentId == null)
				{
					_ChildeElementsByParentId = new Dictionary<string, List<CFMultiElementInfo>>();
				}
				string key = "MultiControlChildeElements" + parentElementId.ToString() + localeCode;
				if (_ChildeElementsByParentId.ContainsKey(key))
				{
					return _ChildeElementsByParentId[key];
				}
				else
				{
					var ans = CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementID(0, CustomFieldID, localeCode, parentElementId);
					_ChildeElementsByParentId.Add(key, ans);
					return ans;
				}
			}
		}
		/// <summary>
		/// Gets the MultiControlElements_SingleValue
		/// </summary>
		/// <param name="localeCode"></param>
		/// <returns>List of CFMultiElementInfo</returns>
		public List<CFMultiElementInfo> MultiControlElements_SingleValue(string localeCode)
		{
			if (_MultiControlElements_SingleValue == null)
			{
				_MultiControlElements_SingleValue = new Dictionary<string, List<CFMultiElementInfo>>();
			}
			// The key includes CustomFieldID even though the dictionary belongs to this one field,
			// so only the locale varies between entries.
			string key = "MultiControlElements_SingleValue" + CustomFieldID.ToString() + localeCode;
			if (_MultiControlElements_SingleValue.ContainsKey(key))
			{
				return _MultiControlElements_SingleValue[key];
			}
			else
			{
				var ans = CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValue(0, CustomFieldID, localeCode);
				_MultiControlElements_SingleValue.Add(key, ans);
				return ans;
			}
		}

		/// <summary>
		/// Gets the MultiControlElements_MultiValue
		/// </summary>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		public List<CFMultiElementInfo> MultiControlElements_MultiValue(string localeCode)
		{
			if (_MultiControlElements_MultiValue == null)
			{
				_MultiControlElements_MultiValue = new Dictionary<string, List<CFMultiElementInfo>>();
			}
			string key = "MultiControlElements_MultiValue" + CustomFieldID.ToString() + localeCode;
			if (_MultiControlElements_MultiValue.ContainsKey(key))
			{
				return _MultiControlElements_MultiValue[key];
			}
			else
			{
				var ans = CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValues(0, CustomFieldID, localeCode);
				_MultiControlElements_MultiValue.Add(key, ans);
				return ans;
			}
		}

		/// <summary>
		/// Gets the MultiControlElements_MultiParents_MultiValue
		/// </summary>
		/// <param name="parentElementsList"></param>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		public List<CFMultiElementInfo> MultiControlElements_MultiParents_MultiValue(string parentElementsList, string localeCode)
		{
			if (_MultiControlElements_MultiParents_MultiValue == null)
			{
				_MultiControlElements_MultiParents_MultiValue = new Dictionary<string, List<CFMultiElementInfo>>();
			}
			// This prefix matches the one used for _ElementsByManyParent, but the entries live in
			// a separate dictionary, so the two never collide.
			string key = "MultiControlElementsByParent" + parentElementsList + localeCode;
			if (_MultiControlElements_MultiParents_MultiValue.ContainsKey(key))
			{
				return _MultiControlElements_MultiParents_MultiValue[key];
			}
			else
			{
				var ans = CustomFieldsDB.GetMultiControlsElementsLocEditArticlesWithValuesByParentElementIDs(0, CustomFieldID, localeCode, parentElementsList);
				_MultiControlElements_MultiParents_MultiValue.Add(key, ans);
				return ans;
			}
		}


		#endregion

		#region Order By ID's
		/// <summary>
		/// Gets the OrderBy ID's
		/// </summary>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		public List<CfOrderByItem> OrderByItems(string localeCode)
		{
			if (_OrderByItems == null)
			{
				_OrderByItems = new Dictionary<string, List<CfOrderByItem>>();
			}
			string key = "OrderByItems" + CustomFieldID.ToString() + localeCode;
			if (_OrderByItems.ContainsKey(key))
			{
				return _OrderByItems[key];
			}
			else
			{
				var ans = CustomFieldsDB.OrderByItems(CustomFieldID, localeCode);
				_OrderByItems.Add(key, ans);
				return ans;
			}
		}
		#endregion

		#region Get Authors and Groups
		/// <summary>
		/// Get the Authors and Groups
		/// </summary>
		/// <param name="fieldsTemplateId"></param>
		/// <returns></returns>
		public Modules.LanraVexNews.Authors.AuthorsAndGroups AuthorsAndGroups(int fieldsTemplateId)
		{
			// Cached after the first call regardless of fieldsTemplateId, so later calls with
			// another template id get the first result.
			if (_AuthorsAndGroups != null) { return _AuthorsAndGroups; }
			_AuthorsAndGroups = CustomFieldsDB.GetCustomFieldNewsAuthorsAndGroups(CustomFieldID, fieldsTemplateId);
			return _AuthorsAndGroups;
		}
		#endregion

		#region Get Categories
		/// <summary>
		/// Get the Categories
		/// </summary>
		/// <returns></returns>
		public List<EvriRen.Modules.LanraVexNews.Categories.Category> CategoryList(int fieldsTemplateId, string localeCode)
		{
			if (_CategoryList == null)
			{
				_CategoryList = new Dictionary<string, List<Categories.Category>>();
			}
			// The template id is not in the key, so one result per locale is kept whatever
			// template is passed later.
			string key = "CategoryList" + CustomFieldID.ToString() + localeCode;
			if (_CategoryList.ContainsKey(key))
			{
				return _CategoryList[key];
			}
			else
			{
				var ans = CustomFieldsDB.GetCustomFieldNewsCategories(fieldsTemplateId, CustomFieldID, localeCode);
				// Levels are fixed before the list is cached, so every cached read returns the
				// already fixed list.
				Categories.CategoryController.FixCategoryLevels(ans);
				_CategoryList.Add(key, ans);
				return ans;
			}
		}
		#endregion

		#region GetElementsFromTable_Loc
		/// <summary>
		/// Gets the MultiControlElements
		/// </summary>
		/// <param name="localeCode"></param>
		/// <returns></returns>
		public List<CFMultiElementInfo> Elements(string localeCode)
		{
			if (_Elements == null)
			{
				_Elements = new Dictionary<string, List<CFMultiElementInfo>>();
			}
			// The key varies only by locale. Example: field 7 and "fr-FR" give "Elements7fr-FR".
			string key = "Elements" + CustomFieldID.ToString() + localeCode;
			if (_Elements.ContainsKey(key))
			{
				return _Elements[key];
			}
			else
			{
				var ans = CustomFieldsDB.GetMultiControlsElementsLoc(CustomFieldID, localeCode);
				_Elements.Add(key, ans);
				return ans;
			}
		}

		#endregion
	}

	#endregion
}
