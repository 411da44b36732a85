/*
 * Serializable settings for one gallery: owning portal, optional module or article, lightbox and
 * thumbnail resize choices, template, thumbnail size, paging, title and description display in the
 * grid and in the lightbox, JPEG quality, module path, avatar source, and an optional link to a
 * separate gallery module. Every value is a plain property over a private field. The constructor
 * fills the defaults, and Clone returns a shallow copy so a caller can change one set without
 * touching another.
 */
using System;
namespace EvriRen.Modules.LanraVexNews
{
[Serializable()]
public class GravityGallerySettings : ICloneable
{
	private int _Id;
	
		 public int Id {
		get { return  _Id; }
			 set { _Id = value; }
		}
	private int _PortalID;
	
		 public int PortalID {
		get { return  _PortalID; }
			 set { _PortalID = value; }
		}
	/// <summary>
	/// Null means the settings are tied to no particular module. ArticleID below follows the same
	/// rule for articles.
	/// </summary>
	private Nullable<int> _ModuleID;
	
		 public  Nullable<int> ModuleID {
		get { return  _ModuleID; }
			 set { _ModuleID = value; }
		}
	private Nullable<int> _ArticleID;
	
		 public  Nullable<int> ArticleID {
		get { return  _ArticleID; }
			 set { _ArticleID = value; }
		}
	private GalleryLightboxType _GalleryLightbox;
	
		 public GalleryLightboxType GalleryLightbox {
		get { return  _GalleryLightbox; }
			 set { _GalleryLightbox = value; }
		}
	private ResizeMethod _ThumbnailResizeMethod;
	
		 public ResizeMethod ThumbnailResizeMethod {
		get { return  _ThumbnailResizeMethod; }
			 set { _ThumbnailResizeMethod = value; }
		}
	private string _Template;
	
		 public string Template {
		get { return  _Template; }
			 set { _Template = value; }
		}
	private int _ThumbnailWidth;
	
		 public int ThumbnailWidth {
		get { return  _ThumbnailWidth; }
			 set { _ThumbnailWidth = value; }
		}
	private int _ThumbnailHeight;
	
		 public int ThumbnailHeight {
		get { return  _ThumbnailHeight; }
			 set { _ThumbnailHeight = value; }
		}
	private int _ItemsPerPage;
	
		 public int ItemsPerPage {
		get { return  _ItemsPerPage; }
			 set { _ItemsPerPage = value; }
		}
	private bool _DisplayTitle;
	
		 public bool DisplayTitle {
		get { return  _DisplayTitle; }
			 set { _DisplayTitle = value; }
		}
	private bool _DisplayDescription;
	
		 public bool DisplayDescription {
		get { return  _DisplayDescription; }
			 set { _DisplayDescription = value; }
		}
	private bool _DisplayTitleInLightbox;
	
		 public bool DisplayTitleInLightbox {
		get { return  _DisplayTitleInLightbox; }
			 set { _DisplayTitleInLightbox = value; }
		}
	private bool _DisplayDescriptionInLightbox;
	
		 public bool DisplayDescriptionInLightbox {
		get { return  _DisplayDescriptionInLightbox; }
			 set { _DisplayDescriptionInLightbox = value; }
		}
	/// <summary>
	/// The constructor sets 97, so thumbnails are saved near full quality unless this is lowered.
	/// </summary>
	private int _JpegQuality;
	
		 public int JpegQuality {
		get { return  _JpegQuality; }
			 set { _JpegQuality = value; }
		}
		
		
	private string _ModulePath;
	
		 public string ModulePath {
		get { return  _ModulePath; }
			 set { _ModulePath = value; }
		}
		
		
	private int _AvatarSource;
	
		 public int AvatarSource {
		get { return  _AvatarSource; }
			 set { _AvatarSource = value; }
		}
	
	private bool _EnablePagination;
	
		public bool EnablePagination {
		get { return _EnablePagination; }
			set { _EnablePagination = value; }
		}
		
	/// <summary>
	/// When true, a link to the gallery module is shown. The link's target comes from
	/// GravityModuleTabId and GravityModuleModuleId, which start with no value.
	/// </summary>
	private bool _ShowLinkToGravityGallery;
	
		 public bool ShowLinkToGravityGallery {
		get { return  _ShowLinkToGravityGallery; }
			 set { _ShowLinkToGravityGallery = value; }
		}
	
	private Nullable<int> _GravityModuleTabId;
	
		 public Nullable<int> GravityModuleTabId {
		get { return  _GravityModuleTabId; }
			 set { _GravityModuleTabId = value; }
		}
	private Nullable<int> _GravityModuleModuleId;
	
		 public Nullable<int> GravityModuleModuleId {
		get { return  _GravityModuleModuleId; }
			 set { _GravityModuleModuleId = value; }
		}
	
	
	
	/// <summary>
	/// Defaults: a 160 by 130 thumbnail box resized proportionally to a fixed width, 5 items per
	/// page with paging on, an empty template, and the module's desktop path. The nullable ids
	/// start without a value, and all display flags stay false until set.
	/// </summary>
	public GravityGallerySettings()
	{
		_ModuleID = new Nullable<int>();
		_ArticleID = new Nullable<int>();
		_GalleryLightbox = GalleryLightboxType.SocialMediaBoxLite;
		_ThumbnailResizeMethod = ResizeMethod.ProportionalFixedWidth;
		_Template = string.Empty;
		_ThumbnailWidth = 160;
		_ThumbnailHeight = 130;
		_ItemsPerPage = 5;
		_JpegQuality = 97;
		_ModulePath = "/DesktopModules/LanraVexNews";
		_AvatarSource = 2;
		_EnablePagination = true;
		_ShowLinkToGravityGallery = true;
		_GravityModuleTabId = new Nullable<int>();
		_GravityModuleModuleId = new Nullable<int>();
	}
	
	/// <summary>
	/// MemberwiseClone copies each field by value. The fields are numbers, flags, nullable ints,
	/// strings and the two lightbox and resize values, so giving a field of the copy a new value
	/// leaves the original unchanged.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
}
}
