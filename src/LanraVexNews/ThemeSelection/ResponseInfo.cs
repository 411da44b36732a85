/*
 * Carries a status and a message for a response. As a data contract, its properties serialize
 * under the lowercase names "status" and "message".
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Entities;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.UI;
using DotNetNuke.UI.Skins;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;

namespace EvriRen.Modules.LanraVexNews.ThemeSelection
{
    /// <summary>
    /// The Serializable attribute also allows runtime binary serialization besides the data
    /// contract form.
    /// </summary>
    [Serializable]
	[DataContract]
	public class ResponseInfo
	{
		[DataMember(Name = "status")]
		public string Status { get; set; }
		[DataMember(Name = "message")]
		public string Message { get; set; }
	}
}
