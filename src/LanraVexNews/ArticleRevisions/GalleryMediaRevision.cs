/*
 * Serializable snapshot of one gallery picture in an article revision, holding its caption text,
 * order, placement and deleted flag.
 */
using System;
namespace EvriRen.Modules.LanraVexNews.ArticleRevisions {
    [Serializable]
    public class GalleryMediaRevision {
        public int PictureID;
        public string Title;
        public string Description;
        public int Position;
        public string ShowMedia;
        public bool Deleted;

        /// <summary>
        /// A new entry starts with empty text, position 1 and "Left" placement.
        /// </summary>
        public GalleryMediaRevision() {
            this.Title = string.Empty;
            this.Description = string.Empty;
            this.Position = 1;
            this.ShowMedia = "Left";
        }
    }
}
