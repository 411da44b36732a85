/*
 * Wraps RSS feed import storage and inspects remote feeds. Each instance method forwards straight
 * to the static RSSImportDB call of the same name with the same arguments and returns its result
 * unchanged, adding no state or checks. The static GetRSSItemFields loads a feed URL, tries it as
 * RSS and then as Atom, and returns the distinct element names found under the first item or
 * entry. It returns an empty list when the feed cannot be loaded or has no items.
 */
#region "Using"
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Net;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Security;
using System.Xml.Schema;
using Argotic.Syndication;
using Argotic.Syndication.Specialized;
using System.Net.Cache;
using System.Security.Cryptography;
#endregion

namespace EvriRen.Modules.LanraVexNews.RSSFeedImport
{
    public sealed class RSSImportController
    {
        public List<RSSFeedImportSettings> GetAllActiveRSSFeeds()
        {
            return RSSImportDB.GetAllActiveRSSFeeds();
        }

        public RSSFeedImportSettings GetRSSFeedImportSettings(int RSSID)
        {
            return RSSImportDB.GetRSSFeedImportSettings(RSSID);
        }

        public void AddFeedArticle(int RSSID, int ArticleID, int PortalID, string CheckType, string CheckData, string FeedType, string CheckId = "")
        {
            RSSImportDB.AddFeedArticle(RSSID, ArticleID, PortalID, CheckType, CheckData, FeedType, CheckId);
        }

        public DataSet GetAllRSSFeedArticlesWithRowNumber(int RSSID)
        {
            return RSSImportDB.GetAllRSSFeedArticlesWithRowNumber(RSSID);
        }

        public int CheckIfImportedFeedExists(int PortalID, int RSSID, string CheckData)
        {
            return RSSImportDB.CheckIfImportedFeedExists(PortalID, RSSID, CheckData);
        }

        public int CheckIfEDSNewsImportedArticleExists(int PortalID, string CheckData)
        {
            return RSSImportDB.CheckIfEDSNewsImportedArticleExists(PortalID, CheckData);
        }

        public int GetImportedFeedArticleId(int PortalID, int RSSID, string CheckData)
        {
            return RSSImportDB.GetImportedFeedArticleId(PortalID, RSSID, CheckData);
        }

        public DataSet GetAllRSSFeedsInPortal(int PortalID)
        {
            return RSSImportDB.GetAllRSSFeedsInPortal(PortalID);
        }

        public void DeleteRSSFeed(int RSSID)
        {
            RSSImportDB.DeleteRSSFeed(RSSID);
        }

        public static List<string> GetRSSItemFields(string rssFeedUrl)
        {
            try
            {
                // Sets TLS 1.2 as the process-wide protocol for all later ServicePointManager
                // connections, not just this request; any failure to set it is ignored.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;//current secure protocol
            } catch {}
            var availableElements = new List<string>();
            XPathDocument xDoc = null;
            XPathNavigator xNav = null;
            XPathNodeIterator itemNodes = null;
            XPathNodeIterator entryNodes = null;
            var isAtom = false;
            string feedData = String.Empty;
            bool isValidRssSource = true;
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // DTDs in the feed are skipped rather than processed, on both the direct read and the
            // fallback read.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            try
            {
                // Try as xml
                using (XmlReader reader = XmlReader.Create(rssFeedUrl, readerSettings))
                {
                    xDoc = new XPathDocument(reader);
                }
            }
            catch
            {
                try
                {
                    // The second attempt sends an explicit request with a fixed user agent, an XML
                    // accept header, up to 200 redirects and a fresh cookie container.
                    HttpWebRequest rssReq = (HttpWebRequest)WebRequest.Create(rssFeedUrl);
                    rssReq.UserAgent = "New";
                    rssReq.Accept = "text/xml";
                    rssReq.AllowAutoRedirect = true;
                    rssReq.MaximumAutomaticRedirections = 200;
                    rssReq.UseDefaultCredentials = false;
                    rssReq.CookieContainer = new System.Net.CookieContainer();

                    XmlDocument xDoc2 = new XmlDocument();

                    using (WebResponse resp = rssReq.GetResponse())
                    {
                        using (Stream ios = resp.GetResponseStream())
                        {
                            xDoc = new System.Xml.XPath.XPathDocument(XmlReader.Create(ios, readerSettings));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When both reads fail, the method skips all parsing and returns the empty
                    // list.
                    isValidRssSource = false;
                }
                
            }

            if (isValidRssSource)
            {
                xNav = xDoc.CreateNavigator();
                XmlNamespaceManager ns = new XmlNamespaceManager(xNav.NameTable);
                ns.AddNamespace("wfw", "http://wellformedweb.org/CommentAPI/");
                ns.AddNamespace("content", "http://purl.org/rss/1.0/modules/content/");
                ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
                ns.AddNamespace("slash", "http://purl.org/rss/1.0/modules/slash/");
                ns.AddNamespace("wfw", "http://search.yahoo.com/mrss");
                ns.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                RsdDocument rdoc = new RsdDocument();


                // Select all the items       
                itemNodes = xNav.Select("/rss/channel/item");
                //Select all the entry tags
                try
                {
                    entryNodes = xNav.Select("/atom:feed/atom:entry", ns);
                } catch { }
                AtomFeed atomFeed = new AtomFeed();

                //load whole feed
                if(itemNodes.Count == 0)
                {
                    try
                    {
                        atomFeed = AtomFeed.Create(new Uri(rssFeedUrl));
                        isAtom = true;
                    }
                    catch
                    {
                        //try and load entry tags
                        if (entryNodes.Count > 0)
                        {
                             // This fallback runs when AtomFeed.Create throws. The raw XPath entry
                             // nodes are used only if the lowercased XML text contains an entry
                             // start tag, either with attributes or bare.
                             if (xNav.OuterXml.ToLower().Contains(@"<entry ") || xNav.OuterXml.ToLower().Contains(@"<entry>"))
                            {
                                itemNodes = entryNodes;
                            }
                        }
                    }
                }

                //loop elements to get fields
                
                if (isAtom)
                {
                    // Only the first entry is examined. The navigator moves to its first child,
                    // and the names of that node's children are collected in document order, each
                    // name once.
                    if (atomFeed.Entries.Count() > 0)
                    {
                        XPathNavigator f = atomFeed.Entries.ToArray()[0].CreateNavigator();

                            if (f.MoveToFirstChild())
                            {
                                XPathNodeIterator children = f.SelectChildren(XPathNodeType.All);
                                while (children.MoveNext())
                                {
                                    if (!availableElements.Contains(children.Current.Name))
                                        availableElements.Add(children.Current.Name);
                                }
                            }
                    }
                }
                else if (itemNodes.Count > 0)
                {
                    // Loop through entry nodes
                    if (itemNodes.MoveNext())
                    {
                        var xpathItem = itemNodes.Current;

                        XPathNodeIterator children = xpathItem.SelectChildren(XPathNodeType.All);
                        //store fields in List
                        while (children.MoveNext())
                        {
                            if (!availableElements.Contains(children.Current.Name))
                                availableElements.Add(children.Current.Name);
                        }
                    }
                }
            }
            return availableElements;
        }
    }
}
