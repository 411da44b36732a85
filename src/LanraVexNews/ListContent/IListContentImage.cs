/*
 * Image settings for list output: JPEG quality held as a byte (so 0 to 255), thumbnail width and
 * height, resize method and crop mode.
 */
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface IListContentImage
    {
        byte            ArticleImageJpegQuality     { get; set; }
        int             ThumbImageWidth             { get; set; }
        int             ThumbImageHeight            { get; set; }
        ResizeMethod    ResizeMethod                { get; set; }
        CropResizeMode  CropResizeMode              { get; set; }
    }
}
