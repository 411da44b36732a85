/*
 * Holds default markup templates as constant strings for sharing, AMP, document lists and link
 * lists. Each template mixes literal HTML, meta tags or JSON with bracketed tokens:
 * [LanraVexnews:...] for article values, [LanraVexnewsLocalizedText:...] for localized labels and
 * [Portal:...] for portal values. Optional parts are wrapped in a matching IfExists or IfNotExists
 * token and an EndIf token. The list templates are split into header, item and footer sections by
 * HTML comment markers. All are verbatim strings, so a literal double quote is written as two.
 */
namespace EvriRen.Modules.LanraVexNews.Defaults
{
   /// <summary>
   /// Because these are const, their values are compiled into every assembly that reads them, so a
   /// changed template reaches other assemblies only after those are rebuilt.
   /// </summary>
   public static class Templates
    {        
        #region News Sharing Templates
        /// <summary>
        /// The header shows the title, an optional subtitle, the author, and the published and
        /// modified times. For events it adds the date, an optional location, an optional price and
        /// a calendar export link. The main image is requested at up to 2048 by 2048 with
        /// proportional resize. After the body come maps, documents and links, then a slideshow
        /// with ten fixed slots numbered 1 to 10, so an eleventh gallery image has no place. Each
        /// slot opens with a numbered IfExists and closes with the unnumbered EndIf:GalleryImage.
        /// </summary>
        public const string FacebookInstantArticleTemplate = @"
<!doctype html>
<html lang=""en"" prefix=""op: http://media.facebook.com/op#"">
	<head>
		<meta charset=""utf-8"">
		<link rel=""canonical"" href=""[LanraVexnews:ArticleLink]"" >
		<meta property=""op:markup_version"" content=""v1.0"">
	</head>
	<body>
		<article>
			<header>
				<h1>[LanraVexnews:Title]</h1>
				[LanraVexnews:IfExists:SubTitle]
					<h2>[LanraVexnews:SubTitle]</h2>
				[LanraVexnews:EndIf:SubTitle]
				<address>[LanraVexnews:Author:DisplayName]</address>
				<time class=""op-published"" datetime=""[LanraVexnews:FormatedDate:O]"">[LanraVexnews:FormatedDate:O]</time>
				<time class=""op-modified"" dateTime=""[LanraVexnews:FormatedLastModifiedDate:O]"">[LanraVexnews:FormatedLastModifiedDate:O]</time>
				[LanraVexnews:IfExists:Event]
					[LanraVexnewsLocalizedText:Eventdate]: <strong>[LanraVexnews:EventDate]</strong>
					[LanraVexnews:IfExists:EventLocation]
					<p>[LanraVexnewsLocalizedText:EventLocation]: <strong>[LanraVexnews:EventLocation]</strong></p>
					[LanraVexnews:EndIf:EventLocation]
					[LanraVexnews:IfExists:Payment]<span>[LanraVexnewsLocalizedText:Price]: [LanraVexnews:Price]</span>[LanraVexnews:EndIf:Payment]
					<a href=""[LanraVexnews:iCalendar]""><span>[LanraVexnewsLocalizedText:ExportEvent]</span></a>
					[LanraVexnews:EndIf:Event]
				[LanraVexnews:IfExists:Image]
				<figure>
					<img src=""[LanraVexnews:Image:Width:2048:Height:2048:Resize:Proportional]"" />
					[LanraVexnews:IfExists:MainImageTitle]
						<figcaption>[LanraVexnews:MainImageTitle]</figcaption>
					[LanraVexnews:EndIf:MainImageTitle]
				</figure>
				[LanraVexnews:EndIf:Image]
			</header>
			<p>[LanraVexnews:Article]</p>
			
			[LanraVexnews:ArticleMaps]
			[LanraVexnews:DocumentList]
			[LanraVexnews:Links]

		<figure class=""op-slideshow"">
			[LanraVexnews:IfExists:GalleryImage:1]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:1:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:2]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:2:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:3]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:3:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:4]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:4:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:5]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:5:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:6]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:6:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:7]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:7:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:8]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:8:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:9]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:9:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
			[LanraVexnews:IfExists:GalleryImage:10]
			<figure>
				<img src=""[LanraVexnews:GalleryImage:10:Width:2048:Height:2048:Resize:Proportional]"" />
			</figure>
			[LanraVexnews:EndIf:GalleryImage]
		</figure>
		<footer>
		</footer>
	</article>
	</body>
</html>
";
        /// <summary>
        /// Open Graph tags carry the portal name, the title, the plain article text cut at 500 (the
        /// card template below uses 200), the current URL and type article. og:image appears only
        /// when an image exists and uses its absolute original URL.
        /// </summary>
        public const string OpenGraphMetaTagsTemplate = @"<meta property=""og:site_name"" content=""[Portal:PortalName]"" />
<meta property=""og:title"" content=""[LanraVexnews:Title]"" />
<meta property=""og:description"" content=""[LanraVexnews:CleanArticleText:500]"" />
<meta property=""og:url"" content=""[LanraVexnews:CurrentURL]"" />
<meta property=""og:type"" content=""article"" />
[LanraVexnews:IfExists:Image]
<meta property=""og:image"" content=""[LanraVexnews:OriginalArticleImage:AbsoluteUrl]"" />
[LanraVexnews:EndIf:Image]
";
        /// <summary>
        /// Card tags use summary_large_image, and as in the Open Graph block the image tag is left
        /// out when no image exists.
        /// </summary>
        public const string TwitterCardMetaTagsTemplate = @"<meta name=""twitter:card"" content=""summary_large_image"" />
<meta name=""twitter:title"" content=""[LanraVexnews:Title]"" />
<meta name=""twitter:description"" content=""[LanraVexnews:CleanArticleText:200]"" />
[LanraVexnews:IfExists:Image]
<meta name=""twitter:image"" content=""[LanraVexnews:OriginalArticleImage:AbsoluteUrl]"" />
[LanraVexnews:EndIf:Image]";

        /// <summary>
        /// This schema.org NewsArticle block places every token inside a JSON string, so each
        /// replaced value lands as string content. The canonical URL identifies the page, and the
        /// publisher name and logo come from portal tokens. The description is the summary limited
        /// to 200 as plain text. Unlike the meta tag templates, the image entry has no IfExists
        /// guard.
        /// </summary>
        public const string StructuredDataJSONTemplate = @"{
""@context"": ""http://schema.org"",
""@type"": ""NewsArticle"",
""mainEntityOfPage"": {
	""@type"": ""WebPage"",
	""@id"": ""[LanraVexnews:CanonicalURL]""
	},
	""headline"": ""[LanraVexnews:Title]"",
	""image"": {
		""@type"": ""ImageObject"",
		""url"": ""[LanraVexnews:OriginalArticleImage:AbsoluteUrl]""
	},
	""datePublished"": ""[LanraVexnews:FormatedDate:O]"",
	""dateModified"": ""[LanraVexnews:FormatedLastModifiedDate:O]"",
	""author"": {
	""@type"": ""Person"",
	""name"": ""[LanraVexnews:Author]""
	},
	""publisher"": {
	""@type"": ""Organization"",
	""name"": ""[Portal:PortalName]"",
	""logo"": {
		""@type"": ""ImageObject"",
		""url"": ""[Portal:LogoFile]""
	}
	},
	""description"": ""[LanraVexnews:Summary:Limit:200:plaintext]""
}
";

        #endregion News Sharing Templates

        #region AMP Templates
        /// <summary>
        /// Each AMP document item shows a link, an extension and a size, and adds a lock icon only
        /// when Document:Permission does not exist. The item's class suffix comes from the document
        /// type token.
        /// </summary>
        public const string AMPArticleDocumentTemplate = @"
	<!--HeaderTemplate-->
<div class=""garratra_aditionalBox garratra_articleDocuments"">
	<h3><span>[LanraVexnewsLocalizedText:Documents]</span></h3>
	<ul>
<!--HeaderEnd-->

<!--TemplateDocument-->
		<li class=""garratra_docType_[LanraVexnews:Document:Type]"">
			<a href=""[LanraVexnews:Document:Link]"" target=""[LanraVexnews:Document:Target]"">[LanraVexnews:Document:Title]</a><span class=""garratra_docDetails"">(<span class=""garratra_docExtension"">[LanraVexnews:Document:FileExtension],</span> <span class=""garratra_docFileSize"">[LanraVexnews:Document:FileSize]</span>)
			[LanraVexnews:IfNotExists:Document:Permission]<i class=""fa fa-lock""></i>[LanraVexnews:EndIf:Document:Permission]
			</span>
			<p class=""garratra_documentDescription"">[LanraVexnews:Document:Description]</p>
		</li>
<!--TemplateDocumentEnd-->

<!--FooterTemplate-->
	</ul>
</div>
<!--FooterEnd-->
";
        #endregion AMP Templates
		
		#region Documents Templates
		
        /// <summary>
        /// Each item shows an icon, a link and a description. Both Permission branches emit
        /// identical markup, so as written the output is the same whichever branch applies.
        /// </summary>
        public const string DefaultDocumentTemplate = @"
<!--HeaderTemplate-->
<div class=""article_documents"">
	<h2>[LanraVexnewsLocalizedText:Documents]</h2>
	<ul>
<!--HeaderEnd-->
<!--TemplateDocument-->
<li class=""EDNdocument"">
	<img alt="""" src=""[LanraVexnews:Document:Icon]"" class=""document_icon"" />
	[LanraVexnews:IfExists:Document:Permission]
		<a href=""[LanraVexnews:Document:Link]"" target=""[LanraVexnews:Document:Target]"">[LanraVexnews:Document:Title]</a><span>[LanraVexnews:Document:Description]</span>
	[LanraVexnews:EndIf:Document:Permission]
	[LanraVexnews:IfNotExists:Document:Permission]
		<a href=""[LanraVexnews:Document:Link]"" target=""[LanraVexnews:Document:Target]"">[LanraVexnews:Document:Title]</a><span>[LanraVexnews:Document:Description]</span>
	[LanraVexnews:EndIf:Document:Permission]
</li>
<!--TemplateDocumentEnd-->
<!--FooterTemplate-->
	</ul>
</div>
<!--FooterEnd-->
";

		#endregion Documents Templates

        #region Links Templates
		
		/// <summary>
		/// The AMP link list has a single TemplateLink item section built from the Link:URL,
		/// Target, Title and Description tokens.
		/// </summary>
		public const string AMPArticleLinksTemplate = @"<!--HeaderTemplate-->
<div class=""garratra_aditionalBox garratra_articleLinks"">
	<h3><span>[LanraVexnewsLocalizedText:LinksIncluded]</span></h3>
	<ul>
<!--HeaderEnd-->

<!--TemplateLink-->
		<li>
			<a href=""[LanraVexnews:Link:URL]"" target=""[LanraVexnews:Link:Target]"">[LanraVexnews:Link:Title]</a><span class=""garratra_listDescription"">[LanraVexnews:Link:Description]</span>
		</li>
<!--TemplateLinkEnd-->

<!--FooterTemplate-->
	</ul>
</div>
<!--FooterEnd-->";

        /// <summary>
        /// There are two item sections: TemplateLink uses Link-prefixed tokens, while
        /// TemplateNewsArticleLink uses the unprefixed Link, Target, Title and Description tokens,
        /// so each section keeps its own token set.
        /// </summary>
        public const string DefaultLinksTemplate = @"
<!--HeaderTemplate-->
<div class=""garratra_article_links"">
	<h2>[LanraVexnewsLocalizedText:LinksIncluded]</h2>
	<ul>
<!--HeaderEnd-->
<!--TemplateLink-->
<li>
	<a href=""[LanraVexnews:Link:URL]"" target=""[LanraVexnews:Link:Target]"">[LanraVexnews:Link:Title]</a><span>[LanraVexnews:Link:Description]</span>
</li>
<!--TemplateLinkEnd-->
<!--TemplateNewsArticleLink-->
<li>
	<a href=""[LanraVexnews:Link]"" target=""[LanraVexnews:Target]"">[LanraVexnews:Title]</a><span class=""garratra_listDescription"">[LanraVexnews:Description]</span>
</li>
<!--TemplateNewsArticleLinkEnd-->
<!--FooterTemplate-->
	</ul>
</div>
<!--FooterEnd-->
";

		#endregion Links Templates
    }
}
