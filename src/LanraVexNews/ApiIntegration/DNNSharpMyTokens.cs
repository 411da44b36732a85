/*
 * Passes content through an optional token-replacement type found by name at run time. The content
 * comes back unchanged when that type or its matching static method is absent, or when the call
 * throws.
 */
using System;
using System.Reflection;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;

namespace EvriRen.Modules.LanraVexNews.ApiIntegration
{
	public static class DNNSharpMyTokens
	{
		public static string ReplaceTokens(string strContent, ModuleInfo modInfo, UserInfo user)
		{
			try
			{
				MethodInfo methodInfo = null;
				Type type = Reflection.CreateType("DNNSharp.MyTokens.MyTokens.MyTokensManager", true);

				if (type == null)
				{
					return strContent;
				}

				// The parameter list (string, UserInfo, bool, ModuleInfo) picks one overload, and
				// the call passes the content, the user, false and the module in that order.
				methodInfo = type.GetMethod("ReplaceTokens", BindingFlags.Static | BindingFlags.Public, null, CallingConventions.Any,
					new Type[] {typeof (string), typeof (UserInfo), typeof (bool), typeof (ModuleInfo)}, null);

				if (methodInfo != null)
				{
					return (string)methodInfo.Invoke(null, new object[] { strContent, user, false, modInfo });
				}

				return strContent;
			}
			catch
			{
				return strContent;
			}
		}
	}
}
