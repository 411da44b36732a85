/*
 * Defines two plain data holders: per-type media counts, and an article-to-gallery link that can
 * be serialized and shallow-copied.
 */
using System;

namespace EvriRen.Modules.LanraVexNews
{
    public class MediaCount
    {
        /// <summary>
        /// All three counts start at zero, since the constructor sets nothing.
        /// </summary>
        private int imageCount;
        private int videoCount;
        private int audioCount;

        public int ImageCount { get { return imageCount; } set { imageCount = value; } }
        public int VideoCount { get { return videoCount; } set { videoCount = value; } }
        public int AudioCount { get { return audioCount; } set { audioCount = value; } }

        public MediaCount()
            {
            }
    }

    [Serializable]
    public class ArticleIntegratedGallery
    {
        public int ArticleID { get; set; }
        public int GalleryID { get; set; }
        public string GalleryName { get; set; }

        /// <summary>
        /// Returns a shallow copy typed as object, so callers must cast it; the copy shares the
        /// GalleryName string reference with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public ArticleIntegratedGallery()
        {
        }
    }
}
