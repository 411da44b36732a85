/*
 * Checks the values a user entered in the generated custom-field controls of an article input form
 * and records why the first bad field fails. The constructor stores its arguments and runs the
 * whole check at once, so IsValid and Info are fixed when construction returns. The form name, the
 * user's custom-field permission and the module's user-selection setting decide whether the rows
 * of the custom-field DataSet are examined, and which control-ID prefix is used. Each row's
 * control type picks a rule: email, hyperlink, date with optional time, or file upload with size
 * and extension limits read from the row's XML rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexNews.CommonHelper;
using EvriRen.Modules.LanraVexNews;

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    public sealed class Validate
    {
        #region Private Declarations

        /// <summary>
        /// Holds the generated input controls; each one is found by an ID built from the template
        /// id, an underscore, the field id, an underscore and a suffix such as txtinput.
        /// </summary>
        private readonly PlaceHolder pnlInputs;
        private readonly PermissionsController.Permissions permissions;
        private readonly SettingsController.NewsModuleSettings combinedNewsSettings;
        private readonly int nFieldsTemplateId;
        private readonly bool bShowCustomFields;
        private readonly DataSet dsCustomFields;
        private readonly PortalSettings portalSettings;
        /// <summary>
        /// Upload state text whose entries start with five bars, followed by the field id, a colon
        /// and a file name, which can be &lt;deleted&gt;.
        /// </summary>
        private readonly string hfFileUploadFieldsState;
        private readonly int? timeOffsetMinutes;
        private readonly string control;
        /// <summary>
        /// Set once by the constructor from Validate_CustomFields; false means Info names the
        /// failing field.
        /// </summary>
        public readonly bool IsValid;

        /// <summary>
        /// Stays null when every field passes; otherwise it holds the message for the first
        /// failure.
        /// </summary>
        private string info = null;
        
        #endregion

        #region Public Members

        /// <summary>
        /// Get Info of Invalid control.
        /// </summary>
        public string Info
        {
            get { return info; }
            private set { info = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Validate"/> class.
        /// </summary>
        /// <param name="_portalsettings">The Portal Settings</param>
        /// <param name="_permissions">The Permissions</param>
        /// <param name="_CombinedNewsSettings">The Combined News Settings</param>
        /// <param name="_placeholder">The placeholder for controls</param>
        /// <param name="_customFields">The Custom Fields</param>
        /// <param name="_cbShowCustomFields">Is Show Custom Fields</param>
        /// <param name="_hfUploadFieldState">The hfUploadFieldState</param>
        /// <param name="_FieldsTemplateID">The _FieldsTemplateID</param>
        /// <param name="_TimeOffsetMinutes">The _TimeOffsetMinutes</param>
        /// <param name="_Control">The name of the input form control</param>
        public Validate(PortalSettings _portalsettings, PermissionsController.Permissions _permissions,
            SettingsController.NewsModuleSettings _CombinedNewsSettings,  PlaceHolder _placeholder,
            DataSet _customFields, bool _cbShowCustomFields, string _hfUploadFieldState, int _FieldsTemplateID, int? _TimeOffsetMinutes, string _Control)
        {
            pnlInputs = _placeholder;
            this.permissions = _permissions;
            this.combinedNewsSettings = _CombinedNewsSettings;
            nFieldsTemplateId = _FieldsTemplateID;
            this.bShowCustomFields = _cbShowCustomFields;
            this.dsCustomFields = _customFields;
            this.portalSettings = _portalsettings;
            this.hfFileUploadFieldsState = _hfUploadFieldState;
            this.timeOffsetMinutes = _TimeOffsetMinutes;
            control = _Control;
            // Validation runs last, after every field it reads has been assigned; moving it above
            // the assignments would make it read nulls and zeros.
            IsValid = Validate_CustomFields();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// validate custom fields.
        /// </summary>
        private bool Validate_CustomFields()
        {
            // A template id of zero means no custom fields are attached, so the form passes
            // without anything being inspected.
            if (this.nFieldsTemplateId == 0)
                return true;
            // num becomes the prefix of every control ID searched below; unless a branch adopts
            // the template id, the method returns true first.
            int num = 0;
            // The edit form always validates, while the mobile form does so only for users with
            // the custom-field permission; any other form name is treated as valid.
            if (control == "fvEditArticles")
            {
                num = nFieldsTemplateId;
            }
            else if (control == "fvMobileInputForm" && permissions.CustomFields)
            {
                // Selection type 2 validates unconditionally, types 0 and 1 validate only when the
                // show-custom-fields box is ticked, and any other type skips validation.
                if (combinedNewsSettings.CFUserSelectionType == 2)
                    num = nFieldsTemplateId;
                else if ((combinedNewsSettings.CFUserSelectionType == 0 || combinedNewsSettings.CFUserSelectionType == 1) && bShowCustomFields)
                    num = nFieldsTemplateId;
                else
                    return true;
            }
            else
                return true;
            if (num == 0)
                return true;
            // With no generated controls, no tables or no field rows there is nothing to compare,
            // so the form passes.
            if (pnlInputs.Controls.Count < 1)
                return true;
            if (this.dsCustomFields.Tables.Count == 0)
                return true;
            if (dsCustomFields.Tables[0].Rows.Count == 0)
                return true;

            // Rows are checked in table order and the method returns at the first failure, so Info
            // only ever describes one field.
            foreach (DataRow dr in dsCustomFields.Tables[0].Rows)
            {
                // nControlTypeID selects the rule; any type not listed in the switch passes
                // without a check.
                CFControlType eType = (CFControlType)Convert.ToInt32(dr["nControlTypeID"]);
                switch (eType)
                {
                    case CFControlType.Email:
                        // For example, template 5 and field 12 give the control ID 5_12_txtinput;
                        // if that control is missing, the field is skipped rather than failed.
                        TextBox field = (TextBox)pnlInputs.FindControl(num + "_" + dr["nFieldID"].ToString() + "_txtinput");
                        if (field != null)
                        {
                            // The trimmed text is written back to the control, so whitespace-only
                            // input counts as empty and later code sees the trimmed value.
                            field.Text = field.Text.Trim();
                            // The field is checked when it is required or when the user typed
                            // something; an empty optional field passes.
                            if (Convert.ToBoolean(dr["bRequired"]) || !string.IsNullOrEmpty(field.Text))
                            {
                                if (!StringHelpers.IsValidEmail(field.Text))
                                {
                                    Info = dr["sFieldName"].ToString() + " is Invalid";
                                    return false;
                                }
                            }
                        }
                        break;
                    case CFControlType.Hyperlink:
                        TextBox txtinput = (TextBox)pnlInputs.FindControl(num + "_" + dr["nFieldID"].ToString() + "_txtinput");
                        if (txtinput != null)
                        {
                            txtinput.Text = txtinput.Text.Trim();
                            if (Convert.ToBoolean(dr["bRequired"]) || !string.IsNullOrEmpty(txtinput.Text))
                            {
                                try
                                {
                                    string p_s_Url;
                                    txtinput.Text = txtinput.Text.Trim();
                                    if (txtinput.Text.Contains("://"))
                                        p_s_Url = txtinput.Text;
                                    else
                                        p_s_Url = "http://" + txtinput.Text;
                                    // The well-formedness test also accepts relative strings, but
                                    // constructing the Uri throws for anything that is not a valid
                                    // absolute URI, and the catch below turns that into the same
                                    // Invalid message.
                                    if (Uri.IsWellFormedUriString(p_s_Url, UriKind.RelativeOrAbsolute))
                                        new Uri(p_s_Url);
                                    else
                                    {
                                        Info = dr["sFieldName"].ToString() + " is Invalid";
                                        return false;
                                    }
                                }
                                catch
                                {
                                    Info = dr["sFieldName"].ToString() + " is Invalid";
                                    return false;
                                }
                            }
                        }
                        break;
                    case CFControlType.DateTimePicker:
                        TextBox txtDate = (TextBox)pnlInputs.FindControl(num + "_" + dr["nFieldID"].ToString() + "_txtDate");
                        if (txtDate != null)
                        {
                            txtDate.Text = txtDate.Text.Trim();
                            if (Convert.ToBoolean(dr["bRequired"]) || !string.IsNullOrEmpty(txtDate.Text))
                            {
                                // A null result, meaning the text could not be read as a date,
                                // fails the field.
                                DateTime? dtDate = DateTimeHelper.GetValidatedValue(txtDate.Text);
                                if (!dtDate.HasValue)
                                {
                                    Info = dr["sFieldName"].ToString() + " is Invalid";
                                    return false;
                                }

                                // The range test applies to the UTC conversion of the date, which
                                // uses the portal settings and the time offset, so a date near a
                                // limit can fail once the offset shifts it.
                                if (!DateTimeHelper.IsInValidSqlRange(DateTimeHelper.ConvertDateTimeToUTC(dtDate.Value, portalSettings, timeOffsetMinutes)))
                                {
                                    Info = dr["sFieldName"].ToString() + " is Invalid, Update it so that it is between 1753 - 9999";
                                    return false;
                                }

                                // The time box is optional; when it exists, the date is checked a
                                // second time with the time of day added.
                                TextBox txtTime = (TextBox)pnlInputs.FindControl(num + "_" + dr["nFieldID"].ToString() + "_txtTime");
                                if (txtTime != null)
                                {
                                    // The default of 00:01 applies when the text has no colon,
                                    // more than one colon, or a part that is not an integer. For
                                    // example, 14:30 gives 14 and 30, while 14h30 keeps 00:01.
                                    int Hours = 0, Minutes = 1;
                                    if (txtTime.Text.Contains(":"))
                                    {
                                        string[] strValue = txtTime.Text.Split(':');
                                        if (strValue.Length == 2)
                                        {
                                            if (!int.TryParse(strValue[0], out Hours) || !int.TryParse(strValue[1], out Minutes))
                                            {
                                                Hours = 0;
                                                Minutes = 1;
                                            }
                                        }
                                    }
                                    // Parsed values outside 0-23 or 0-59 mark the field invalid
                                    // before they reach the DateTime constructor.
                                    if (Hours < 0 || Hours > 23 || Minutes < 0 || Minutes > 59)
                                    {
                                        Info = dr["sFieldName"].ToString() + " is Invalid";
                                        return false;
                                    }
                                    // Seconds are set to zero, and the second range test catches a
                                    // time of day that pushes the UTC value past a limit.
                                    dtDate = new DateTime(dtDate.Value.Year, dtDate.Value.Month, dtDate.Value.Day, Hours, Minutes, 0);
                                    if (!DateTimeHelper.IsInValidSqlRange(DateTimeHelper.ConvertDateTimeToUTC(dtDate.Value, portalSettings, timeOffsetMinutes)))
                                    {
                                        Info = dr["sFieldName"].ToString() + " is Invalid, Update it so that it is between 1753 - 9999";
                                        return false;
                                    }
                                }
                            }
                        }
                        break;
                    case CFControlType.UploadField:
                        // Upload controls use the suffix fuj, for example 5_12_fuj.
                        FileUpload fujQuickAddFile = (FileUpload)pnlInputs.FindControl(num + "_" + dr["nFieldID"].ToString() + "_fuj");
                        if (fujQuickAddFile != null)
                        {
                            string extension;
                            // A required field is checked even when no file was posted, while an
                            // optional field is checked only when a file arrived.
                            if (Convert.ToBoolean(dr["bRequired"]) || fujQuickAddFile.HasFile)
                            {
                                string FileName = string.Empty;
                                // For example, with field id 7 the marker is |||||7:, and the text
                                // after it, up to the next five bars or the end, becomes FileName.
                                if (hfFileUploadFieldsState.Contains("|||||" + dr["nFieldID"].ToString() + ":"))
                                {
                                    // The offset skips the five bars, the field id and the colon,
                                    // so the start lands right after the colon.
                                    FileName = hfFileUploadFieldsState.Substring(hfFileUploadFieldsState.IndexOf("|||||" + dr["nFieldID"].ToString() + ":") + 6 + dr["nFieldID"].ToString().Length);
                                    if (FileName.Contains("|||||"))
                                        FileName = FileName.Substring(0, FileName.IndexOf("|||||"));
                                }
                                // A <deleted> entry skips every upload check for this field; with
                                // no entry, FileName stays empty and the checks run.
                                if (FileName != "<deleted>")
                                {
                                    // A required field must receive a posted file in this request,
                                    // whatever name the state text records.
                                    if (Convert.ToBoolean(dr["bRequired"]) && !fujQuickAddFile.HasFile)
                                    {
                                        Info = dr["sFieldName"].ToString() + " is Required";
                                        return false;
                                    }
                                    // sRules is XML whose root holds MaxFileSize in megabytes and
                                    // an AllowedExtensions element whose child element names are
                                    // the permitted extensions.
                                    XDocument xdoc = XDocument.Parse(dr["sRules"].ToString());
                                    // For example, MaxFileSize 2 allows up to 2 * 1024 * 1024 =
                                    // 2097152 bytes, and one byte more fails.
                                    if (fujQuickAddFile.PostedFile.ContentLength > (Convert.ToInt32(xdoc.Root.Element("MaxFileSize").Value) * 1024 * 1024))
                                    {
                                        Info = dr["sFieldName"].ToString() + " file size is too large.";
                                        return false;
                                    }
                                    // The extension is lower-cased and its dot removed, so
                                    // photo.JPG is matched against an element named jpg; element
                                    // names are compared case-sensitively.
                                    extension = System.IO.Path.GetExtension(fujQuickAddFile.FileName).ToLower();
                                    if (extension.StartsWith("."))
                                        extension = extension.Remove(0, 1);
                                    // The base name has invalid file-name characters removed and
                                    // is then URL-decoded; if nothing remains, the upload is
                                    // rejected below.
                                    string strFileName = HttpUtility.UrlDecode(StringHelpers.RemoveInvalidFileNameCharacters(System.IO.Path.GetFileNameWithoutExtension(fujQuickAddFile.FileName)));
                                    if (!xdoc.Root.Element("AllowedExtensions").Elements().Any(a => a.Name.LocalName == extension))
                                    {
                                        Info =  dr["sFieldName"].ToString() + " file type is not Allowed.";
                                        return false;
                                    }
                                    if (string.IsNullOrEmpty(strFileName))
                                    {
                                        Info = dr["sFieldName"].ToString() + " file upload error";
                                        return false;
                                    }
                                }
                            }

                        }
                        break;
                    // Colour and password fields have no rule and always pass.
                    case CFControlType.ColorPicker:
                        break;
                    case CFControlType.Password:
                        break;
                }
            }
            // Reached only when no row failed.
            return true;
        }

        #endregion
    }
}
