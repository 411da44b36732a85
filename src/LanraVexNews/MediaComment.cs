#define DEBUG
using System;

namespace EvriRen.Modules.LanraVexNews
{
/// <summary>
/// One comment on a gallery picture. UserID is null for anonymous authors.
/// </summary>
public class MediaComment
{
  public int CommentID;
  public int PortalID;
  public int PictureID;
  public int? UserID;
  public bool IsAuthorRegistrated;
  public string AuthorIP;
  public string AuthorName;
  public string AuthorEmail;
  public string RawComment;
  public string FormatedComment;
  public DateTime DateAdded;
  public int GoodVotes;
  public int BadVotes;
  public bool Approved;

  /// <summary>
  /// Only the text fields are set to empty strings. Vote counts, Approved and DateAdded keep their
  /// defaults.
  /// </summary>
  public MediaComment()
  {
    this.AuthorName = "";
    this.AuthorEmail = "";
    this.RawComment = "";
    this.FormatedComment = "";
  }
}
}
