/*
 * Probes WebP support and wraps basic file operations. CheckWebpImage requests a WebP URL and,
 * only if that succeeds, converts a PNG source to WebP in memory, returning true only when both
 * steps finish. DeleteFile and ReadFile swallow errors, MoveFile and CopyFile log them with the
 * current portal settings, and CopyFile uses DeleteFile to clear its destination.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Text;
using DotNetNuke.Entities.Portals;

using ImageProcessor;
using ImageProcessor.Imaging.Formats;
using ImageProcessor.Plugins.WebP.Imaging.Formats;

namespace EvriRen.Modules.LanraVexNews
{
    public static class FileHelper
    {
        public static bool CheckWebpImage(string absoluteWebpimageUrl,string absolutePngImageUrl)
        {
            var convertWebpImage = false;

            try
            {
                // The protocol set here is process-wide, so it also governs later requests
                // elsewhere in the application; a failure to set it is ignored.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }
            catch { }

            try
            {
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(absoluteWebpimageUrl);
                req.Method = "GET";
                req.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/29.0.1547.65 Safari/537.36";
                req.Accept = "text/html";

                req.ServicePoint.ConnectionLimit = 20;
                req.AllowAutoRedirect = true;
                req.MaximumAutomaticRedirections = 5;
                // Uses the framework's default request timeout of 100 seconds, so a stalled server
                // cannot block the caller indefinitely.
                req.Timeout = 100000;
                req.KeepAlive = true;
                req.UseDefaultCredentials = true;

                req.Headers.Add("Keep-Alive:x");

                // GetResponse throws on network errors and non-success HTTP statuses, so each of
                // these returns false before any conversion is tried.
                var resp = req.GetResponse();
                string str = string.Empty;

                Stream cashStream = resp.GetResponseStream();
                using (System.IO.StreamReader sr = new System.IO.StreamReader(cashStream, Encoding.UTF8))
                {
                    str = sr.ReadToEnd();
                };
                resp.Close();
                convertWebpImage = true;
            }
            catch
            {
                convertWebpImage = false;
                return convertWebpImage;
            }

            try
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    using (ImageFactory imageFactory = new ImageFactory(false))
                    {
                        // The image comes from the second argument, not the URL checked above; the
                        // quality-95 WebP output goes to a memory stream that is discarded, so
                        // only whether this chain throws matters.
                        imageFactory.Load(absolutePngImageUrl)
                             .Format(new WebPFormat())
                             .Quality(95)
                             .Save(outStream);
                    }
                }
            }
            catch (Exception exc)
            {
                // A conversion failure overrides the successful download.
                convertWebpImage = false;
            }
            return convertWebpImage;
        }

        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                try { File.Delete(filePath); }
                catch { }
            }
        }

        public static string ReadFile(string filePath)
        {
            // Missing, unreadable and empty files all yield an empty string.
            if (!File.Exists(filePath)) { return string.Empty; }
            var fileContent = string.Empty;
            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath, Encoding.UTF8))
                {
                    fileContent = sr.ReadToEnd();
                };
            }
            catch { }
            return fileContent;
        }

        public static void MoveFile(string sourceFilePath, string destinationFilePath)
        {
            try
            {
                File.Move(sourceFilePath, destinationFilePath);
            }
            catch (Exception exc)
            {
                // File.Move throws if the destination exists or the source is missing; that is
                // logged, not rethrown.
                DataAccess.LogException(exc, "File Move Error", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        public static void CopyFile(string sourceFilePath, string destinationFilePath)
        {
            CopyFile(sourceFilePath, destinationFilePath, true);
        }

        public static void CopyFile(string sourceFilePath, string destinationFilePath, bool Override)
        {
            try
            {
                if (Override && File.Exists(destinationFilePath))
                {
                    // DeleteFile swallows errors, so an undeletable destination stays, the next
                    // check fails and the copy is silently skipped.
                    DeleteFile(destinationFilePath);
                }
                // With Override false an existing destination is kept; a missing source does
                // nothing and logs nothing.
                if (File.Exists(sourceFilePath) && !File.Exists(destinationFilePath))
                {
                    File.Copy(sourceFilePath, destinationFilePath);
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "File Copy Error", 1, PortalController.GetCurrentPortalSettings());
            }
        }
    }
}
