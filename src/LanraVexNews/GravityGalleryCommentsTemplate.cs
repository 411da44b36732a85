#define DEBUG

namespace EvriRen.Modules.LanraVexNews
{
/// <summary>
/// Template fragments for the gallery comment section. Each starts empty rather than null, so unset
/// parts can be joined without null checks.
/// </summary>
public class GravityGalleryCommentsTemplate
{
  public string CommentsSectionWrapperHeader;
  public string CommentsListHeader;
  public string SingleCommentInList;
  public string CommentsListFooter;
  public string CommentsSectionWrapperFooter;
  public string CommentsAddForm;
  /// <summary>
  /// Form shown to visitors who are not logged in. The form above serves registered users.
  /// </summary>
  public string CommentsAddFormUnregisteredUser;

  public GravityGalleryCommentsTemplate()
  {
    this.CommentsSectionWrapperHeader = string.Empty;
    this.CommentsListHeader = string.Empty;
    this.SingleCommentInList = string.Empty;
    this.CommentsListFooter = string.Empty;
    this.CommentsSectionWrapperFooter = string.Empty;
    this.CommentsAddForm = string.Empty;
    this.CommentsAddFormUnregisteredUser = string.Empty;
  }
}
}
