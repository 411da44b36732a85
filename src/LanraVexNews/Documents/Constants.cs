namespace EvriRen.Modules.LanraVexNews.Documents
{
    /// <summary>
    /// Texts the document upload handler logs and returns to the browser as its message.
    /// </summary>
    internal static class Constants
    {
        internal static class Logging
        {
            public const string ModuleName = "LanraVexNews - htmldocumentuploader";
            public const string AttachmentError = "Attachment Failed";
            public const string AttachmentErrorInvalidFiles = "Attachment Failed <br/>File type not allowed";
            public const string AttachmentErrorNoPermissions = "Attachment Failed <br/>No permission to upload";
            public const string AttachmentErrorArticleIdMissingOrInvalid = "Attachment Failed <br/>Article ID missing or invalid";
            public const string AttachmentErrorUnkown = "Attachment Failed <br/>Unknown request";
            public const string AttachmentErrorPortalSettingsNotAvailable = "Attachment Failed <br/>Portal settings not available";
        }
    }
}
