/*
 * Holds the per-module search settings of the news module, reads and writes them through SearchDB
 * with a portal-and-module keyed cache in front of reads, and builds the search-by-letter pieces.
 * Settings carry a SettingsJson object whose SearchByLetter part lists one alphabet per locale.
 * SearchByLetterHelper picks one of those alphabets by the thread's culture, falling back to the
 * portal default language and then to A to Z, and groups its comma-separated entries by character
 * length. From those groups it builds a SQL condition on Title and an adjusted total of per-letter
 * counts. The helper fixes its alphabet at construction and keeps its groups for its lifetime, so
 * a new helper is needed after the alphabet or the culture changes.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using EvriRen.Modules.LanraVexnews.FrameworkHelpers;


namespace EvriRen.Modules.LanraVexNews
{
    public sealed class SearchController
    {
        #region SearchController Object 

        #region SearchSettings
        [System.Serializable]
        public sealed class SearchSettings
        {
            /// <summary>
            /// Defaults: every string setting is empty; header, all authors, articles and events
            /// are on; visibility is Always; the bar is vertical; there are no sharing portals and
            /// SettingsJson is empty. ModuleID stays 0 and the nullable IDs stay null until set.
            /// </summary>
            public SearchSettings()
            {
                DisplayAllAuthors = true;
                SearchButtonPosition = string.Empty;
                DisplayStyle = string.Empty;
                HTMLTemplate = string.Empty;
                SearchTemplate = string.Empty;
                SearchWay = string.Empty;
                DisplayResults = string.Empty;
                DisplayHeader = true;
                SearchArticles = true;
                SearchEvents = true;
                Visibility = Visibility.Always;
                SearchBarOrientation = SearchBarOrientation.Vertical;
                PortalSharingIdList = new List<int>();
                EventsFilterType = EventsFilterType.LimitToNumberOfDaysInPast;
                SettingsJson = new SettingsJson();
                AutocompleteLinkFromNewsDetails = false;
                CFUseORBetweenElements = false;
            }
            public int ModuleID { get; set; }
            public int? SharingPortalID { get; set; }
            public bool DisplayAllAuthors { get; set; }
            public string SearchButtonPosition { get; set; }
            public string DisplayStyle { get; set; }
            public string HTMLTemplate { get; set; }
            public string SearchTemplate { get; set; }
            public string SearchWay { get; set; }
            public string DisplayResults { get; set; }
            
            public bool ShowAllCategories { get; set; }
            public bool AutoAddChildCategories { get; set; }
            public bool IsSocialInstance { get; set; }
            public bool HideUnlocalizedItems { get; set; }
            public bool AutoComplete { get; set; }
            public bool Imported { get; set; }
            public int? FieldsTemplateID { get; set; }
            public bool DisplayHeader { get; set; }
            public SearchType SearchType { get; set; }
            public bool UseCategoriesFieldTemplates { get; set; }
            public bool SearchArticles { get; set; }
            public bool SearchEvents { get; set; }
            public int? SearchEventsLimitByDays { get; set; }
            public bool SearchOnlySelectedCFGroup { get; set; }
            public Visibility Visibility { get; set; }
            public bool ResetButtonVisible { get; set; }
            public EventsFilterType EventsFilterType { get; set; }
            public SearchBarOrientation SearchBarOrientation { get; set; }

            /// <summary>
            /// True only when at least one sharing portal ID is listed; the empty list set by the
            /// constructor means no sharing.
            /// </summary>
            public bool IsPortalSharing
            {
                get
                {
                    return PortalSharingIdList.Count > 0;
                }
            }
            public List<int> PortalSharingIdList { get; set; }
            public SettingsJson SettingsJson { get; set; }
            public bool AutocompleteLinkFromNewsDetails { get; set; }

            private string CacheKeyPrefix(int portalId)
            {
                return "SearchSettings_PID_" + portalId + "_";
            }

            /// <summary>
            /// Extends the same text that cachekeyBase builds for the whole module with a locale
            /// suffix: portal 0, module 412 and locale en-US give
            /// SearchSettings_PID_0_MID_412_en-US.
            /// </summary>
            public string ContentCacheKey(int portalId, string localeCode)
            {
                return CacheKeyPrefix(portalId) + "MID_" + ModuleID + "_" + localeCode;
            }

            public bool CFUseORBetweenElements { get; set; }

            public bool ShowCFUseORBetweenElements { get; set; }
        }

        public static class SearchDefaults
        {
            /// <summary>
            /// Comma-separated list split by SearchAlphabetList; used when no locale alphabet
            /// matches the current culture or the portal default language.
            /// </summary>
            public static string DefaultSearchAlphabet = "A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z";
        }
        #endregion

        #region Create

        /// <summary>
        /// Passes the settings straight to SearchDB; this method touches no cache entry itself,
        /// including the one read by GetSearchSettings(portalId, moduleId).
        /// </summary>
        public void InsertUpdateSettings(SearchSettings searchSettings)
        {
            SearchDB.InsertUpdateSettings(searchSettings);
        }
        #endregion

        #region Reads 

        /// <summary>
        /// Uncached read by module ID alone; the two-argument overload below wraps it with the
        /// cache.
        /// </summary>
        public SearchSettings GetSearchSettings(int ModuleID)
        {
            return SearchDB.GetSearchSettings(ModuleID);
        }

        /// <summary>
        /// Key for the whole settings object of one module in one portal, e.g. portal 0 and module
        /// 412 give SearchSettings_PID_0_MID_412.
        /// </summary>
        private static string cachekeyBase(int portalId, int moduleId)
        {
            return "SearchSettings_PID_" + portalId + "_MID_" + moduleId;
        }

        /// <summary>
        /// Cache-aside read: a hit is returned through an as cast, so an object of another type
        /// under this key yields null. A miss loads by module ID only, so portalId shapes just the
        /// key.
        /// </summary>
        public SearchSettings GetSearchSettings(int portalId, int moduleId)
        {
            object obj = DataCache.GetCache(cachekeyBase(portalId, moduleId));
            if (obj == null)
            {
                SearchSettings result = new SearchController().GetSearchSettings(moduleId);
                // A null result is not stored, so a module with no settings reaches SearchDB again
                // on every call.
                if (result != null)
                {
                    // Written through edsCacheManager but read back through DataCache under the
                    // same key.
                    edsCacheManager.SetCache(cachekeyBase(portalId, moduleId), result);
                }
                return result;
            }
            return obj as SearchSettings;
        }

        #endregion 

        #endregion        

        #region Category Field Items
        /// <summary>
        /// Category field items are read, inserted, deleted and looked up by module ID; each of
        /// these methods passes its arguments straight to SearchDB.
        /// </summary>
        public static DataSet GetCategoryFieldItems(int ModuleID)
        {
            return SearchDB.GetCategoryFieldItems(ModuleID);
        }
        public static void InsertCategoryFieldItem(int ModuleID, int CategoryID, int FieldsTemplateID)
        {
            SearchDB.InsertCategoryFieldItem(ModuleID, CategoryID, FieldsTemplateID);
        }
        public static void DeleteCategoryFieldItems(int ModuleID)
        {
            SearchDB.DeleteCategoryFieldItems(ModuleID);
        }

        public static int GetFieldTemplateByCategoryID(int ModuleID, int CategoryID)
        {
            return SearchDB.GetFieldTemplateByCategoryID(ModuleID, CategoryID);
        }

        #endregion

        #region SearchSettingsJson

        /// <summary>
        /// Extra search settings; ToString returns what DataContractHelper.Serialize produces,
        /// using the camel-case member names given below.
        /// </summary>
        [DataContract]
        public class SettingsJson
        {

            public SettingsJson()
            {
                SearchByLetter = new SearchByLetter();
            }

            [DataMember(Name = "searchByLetter")]
            public SearchByLetter SearchByLetter { get; set; }

            public override string ToString()
            {
                return DataContractHelper.Serialize(this);
            }

        }

        [DataContract]
        public class SearchByLetter
        {
            public SearchByLetter()
            {
                LocaleAlphabets = new List<LocaleAlphabet>();
            } 

            /// <summary>
            /// One alphabet per locale code; InitSearchAlphabet takes the first entry whose
            /// LocaleCode matches, so later entries with the same code are ignored. This member is
            /// a public field, not a property.
            /// </summary>
            [DataMember(Name = "localeAlphabets")]
            public List<LocaleAlphabet> LocaleAlphabets;

            [DataMember(Name = "showCountByLetter")]
            public bool ShowCountByLetter { get; set; }

            [DataMember(Name = "disableLetterWithNoContent")]
            public bool DisableLetterWithNoContent { get; set; }
        }
        #endregion

        #region SearchByLetterHelper

        public class SearchByLetterHelper
        {
            /// <summary>
            /// Alphabet entries that share one character count, such as all one-character letters
            /// or all two-character letters.
            /// </summary>
            private class LetterGroup
            {
                private int _cardinality;

                private List<string> _letters;

                public LetterGroup()
                {
                    Letters = new List<string>();
                }

                public int Cardinality
                {
                    get
                    {
                        return _cardinality;
                    }
                    set
                    {
                        _cardinality = value;
                    }
                }

                public List<string> Letters
                {
                    get
                    {
                        return _letters;
                    }
                    set
                    {
                        _letters = value;
                    }
                }
            }

            private readonly PortalSettings _portalSettings;

            private readonly SearchSettings _searchSettings;

            /// <summary>
            /// Built once by GetLetterGroups and reused for the rest of the helper's lifetime.
            /// </summary>
            private List<LetterGroup> _letterGroups;

            /// <summary>
            /// Set once by InitSearchAlphabet from the constructor.
            /// </summary>
            private string _searchAlphabet;





            /// <summary>
            /// Resolves the alphabet at once, so the result depends on the calling thread's culture
            /// at construction time, not at later calls.
            /// </summary>
            public SearchByLetterHelper(PortalSettings portalSettings, SearchSettings searchSettings)
            {
                _portalSettings = portalSettings;
                _searchSettings = searchSettings;
                InitSearchAlphabet();
            }

            [IgnoreDataMember]
            public List<string> SearchAlphabetList
            {
                get
                {
                    // Builds a new list from SearchAlphabet on every access.
                    return StringHelpers.ToStringList(SearchAlphabet, ',');
                }
            }

            [IgnoreDataMember]
            public string SearchAlphabet
            {
                get
                {
                    return _searchAlphabet;
                }
                private set
                {
                    _searchAlphabet = value;
                }
            }

            /// <summary>
            /// Lookup order is current culture name, then portal default language, then
            /// SearchDefaults. E.g. culture fr-FR with only an en-US entry and default language
            /// en-US yields the en-US alphabet; with no entries at all it yields A to Z.
            /// </summary>
            private void InitSearchAlphabet()
            {
                LocaleAlphabet localeAlphabet = (from l in _searchSettings.SettingsJson.SearchByLetter.LocaleAlphabets
                                                 where l.LocaleCode == Thread.CurrentThread.CurrentCulture.Name
                                                 select l).FirstOrDefault();
                if (localeAlphabet != null)
                {
                    SearchAlphabet = localeAlphabet.Alphabet;
                    return;
                }
                // Skips the second lookup when the culture already equals the default language,
                // since that lookup has just failed.
                if (Thread.CurrentThread.CurrentCulture.Name != _portalSettings.DefaultLanguage)
                {
                    localeAlphabet = (from l in _searchSettings.SettingsJson.SearchByLetter.LocaleAlphabets
                                      where l.LocaleCode == _portalSettings.DefaultLanguage
                                      select l).FirstOrDefault();
                }
                if (localeAlphabet != null)
                {
                    SearchAlphabet = localeAlphabet.Alphabet;
                    return;
                }
                SearchAlphabet = SearchDefaults.DefaultSearchAlphabet;
            }

            public string GetPartialSql(string localeCode)
            {
                List<LetterGroup> searchByLetterLists = GetLetterGroups();
                // Descending order puts the longest entries first and the shortest group last,
                // which both shortest and the loops below rely on.
                List<LetterGroup> list = (from l in searchByLetterLists
                                          orderby l.Cardinality descending
                                          select l).ToList();
                LetterGroup shortest = list[list.Count - 1];
                string input = "";
                int num;
                int num2;
                int num3;
                int num4;
                // This articles-only branch and the else branch below produce the same text for
                // the same inputs; keep them matching when editing either.
                if (_searchSettings.SearchArticles && !_searchSettings.SearchEvents)
                {
                    if (string.IsNullOrEmpty(localeCode))
                    {
                        // With several groups the OR chain is wrapped in parentheses; a single
                        // group yields one bare IN test.
                        if (list.Count > 1)
                        {
                            // Example alphabet A,B,CH: groups sort as [CH] with cardinality 2,
                            // then [A,B] with cardinality 1, so shortest has cardinality 1 and
                            // this starts with an IN test on LEFT(Title, 1) against rows where
                            // [length] = 1.
                            input = " (UPPER(LEFT(Title, " + shortest.Cardinality + ")) IN " + "(SELECT name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCase WHERE [length] = " + shortest.Cardinality + ")";
                            for (num = 0; num < list.Count; num++)
                            {
                                // Each cardinality has exactly one group and the list is sorted
                                // descending, so meeting the shortest cardinality means only the
                                // last group is left; in the A,B,CH example the loop appends once,
                                // for cardinality 2.
                                if (list[num].Cardinality == shortest.Cardinality)
                                {
                                    break;
                                }
                                object obj = input;
                                // For a longer group, appends a NOT IN test against rows of that
                                // length whose name is not among the group's own letters, joined
                                // with commas by StringHelpers.ToString, plus an IS NULL
                                // alternative for the same prefix.
                                input = string.Concat(new object[]
                                {
                                    obj,
                                    " OR UPPER(LEFT(b.Title, ",
                                    list[num].Cardinality,
                                    ")) NOT IN ",
                                    "(SELECT name FROM ",
                                    QuasaRiaConnectionManager.GetOwnerAndQualifier(),
                                    "LanraVexnewsCase WHERE [length] = ",
                                    list[num].Cardinality,
                                    " AND name NOT IN (",
                                    StringHelpers.ToString(list[num].Letters, ','),
                                    ")) OR UPPER(LEFT(b.Title, ",
                                    list[num].Cardinality,
                                    ")) IS NULL"
                                });
                            }
                            // Closes the parenthesis opened before the first IN test.
                            input += ")";
                        }
                        else
                        {
                            input = " UPPER(LEFT(Title, " + shortest.Cardinality + ")) IN " + "(SELECT name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCase WHERE [length] = " + shortest.Cardinality + ")";
                        }
                    }
                    else if (list.Count > 1)
                    {
                        // The locale test sits outside the parenthesis, so it is ANDed with the
                        // whole OR chain rather than with its first alternative only.
                        input = " b.LocaleCode = @LocaleCode AND (UPPER(LEFT(b.Title, " + shortest.Cardinality + ")) IN " + "(SELECT name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCase WHERE [length] = " + shortest.Cardinality + ")";
                        for (num2 = 0; num2 < list.Count; num2++)
                        {
                            if (list[num2].Cardinality == shortest.Cardinality)
                            {
                                break;
                            }
                            object obj2 = input;
                            input = string.Concat(new object[]
                            {
                                obj2,
                                " OR UPPER(LEFT(b.Title, ",
                                list[num2].Cardinality,
                                ")) NOT IN ",
                                "(SELECT name FROM ",
                                QuasaRiaConnectionManager.GetOwnerAndQualifier(),
                                "LanraVexnewsCase WHERE [length] = ",
                                list[num2].Cardinality,
                                " AND name NOT IN (",
                                StringHelpers.ToString(list[num2].Letters, ','),
                                ")) OR UPPER(LEFT(b.Title, ",
                                list[num2].Cardinality,
                                ")) IS NULL"
                            });
                        }
                        input += ")";
                    }
                    else
                    {
                        // A single group has no OR chain, so no parentheses are needed after the
                        // locale test.
                        input = " b.LocaleCode = @LocaleCode AND UPPER(LEFT(b.Title, " + shortest.Cardinality + ")) IN " + "(SELECT name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCase WHERE [length] = " + shortest.Cardinality + ")";
                    }
                }
                else if (string.IsNullOrEmpty(localeCode))
                {
                    if (list.Count > 1)
                    {
                        // Same text as the articles-only case without a locale.
                        input = " (UPPER(LEFT(Title, " + shortest.Cardinality + ")) IN " + "(SELECT name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCase WHERE [length] = " + shortest.Cardinality + ")";
                        for (num3 = 0; num3 < list.Count; num3++)
                        {
                            if (list[num3].Cardinality == shortest.Cardinality)
                            {
                                break;
                            }
                            object obj3 = input;
                            input = string.Concat(new object[]
                            {
                                obj3,
                                " OR UPPER(LEFT(b.Title, ",
                                list[num3].Cardinality,
                                ")) NOT IN ",
                                "(SELECT name FROM ",
                                QuasaRiaConnectionManager.GetOwnerAndQualifier(),
                                "LanraVexnewsCase WHERE [length] = ",
                                list[num3].Cardinality,
                                " AND name NOT IN (",
                                StringHelpers.ToString(list[num3].Letters, ','),
                                ")) OR UPPER(LEFT(b.Title, ",
                                list[num3].Cardinality,
                                ")) IS NULL"
                            });
                        }
                        input += ")";
                    }
                    else
                    {
                        input = " UPPER(LEFT(Title, " + shortest.Cardinality + ")) IN " + "(SELECT name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCase WHERE [length] = " + shortest.Cardinality + ")";
                    }
                }
                else if (list.Count > 1)
                {
                    // Same text as the articles-only case with a locale.
                    input = " b.LocaleCode = @LocaleCode AND (UPPER(LEFT(b.Title, " + shortest.Cardinality + ")) IN " + "(SELECT name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCase WHERE [length] = " + shortest.Cardinality + ")";
                    for (num4 = 0; num4 < list.Count; num4++)
                    {
                        if (list[num4].Cardinality == shortest.Cardinality)
                        {
                            break;
                        }
                        object obj4 = input;
                        input = string.Concat(new object[]
                        {
                            obj4,
                            " OR UPPER(LEFT(b.Title, ",
                            list[num4].Cardinality,
                            ")) NOT IN ",
                            "(SELECT name FROM ",
                            QuasaRiaConnectionManager.GetOwnerAndQualifier(),
                            "LanraVexnewsCase WHERE [length] = ",
                            list[num4].Cardinality,
                            " AND name NOT IN (",
                            StringHelpers.ToString(list[num4].Letters, ','),
                            ")) OR UPPER(LEFT(b.Title, ",
                            list[num4].Cardinality,
                            ")) IS NULL"
                        });
                    }
                    input += ")";
                }
                else
                {
                    input = " b.LocaleCode = @LocaleCode AND UPPER(LEFT(b.Title, " + shortest.Cardinality + ")) IN " + "(SELECT name FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsCase WHERE [length] = " + shortest.Cardinality + ")";
                }
                return input;
            }

            /// <summary>
            /// Groups entries in the order they are first met; e.g. A,B,CH,C gives [A,B,C] with
            /// cardinality 1, then [CH] with cardinality 2. Cardinality is the number of UTF-16
            /// chars in each entry.
            /// </summary>
            private List<LetterGroup> GetLetterGroups()
            {
                // Returns the groups already built, so later changes to the alphabet are not seen.
                if (_letterGroups != null)
                {
                    return _letterGroups;
                }
                _letterGroups = new List<LetterGroup>();
                foreach (string current in SearchAlphabetList)
                {
                    int cardinality = current.ToCharArray().Length;
                    // Linear search for the group of this length; at most one group per length
                    // ever exists.
                    LetterGroup group = _letterGroups.Where((LetterGroup l) => l.Cardinality == cardinality).FirstOrDefault();
                    if (group != null)
                    {
                        group.Letters.Add(current);
                    }
                    else
                    {
                        LetterGroup newGroup = new LetterGroup();
                        newGroup.Cardinality = cardinality;
                        group = newGroup;
                        group.Letters.Add(current);
                        _letterGroups.Add(group);
                    }
                }
                return _letterGroups;
            }

            /// <summary>
            /// Sums Count over all rows, then, when the alphabet has multi-character letters,
            /// subtracts the count of each row whose StartsWith equals such a letter, ignoring
            /// case. E.g. rows A=5, B=3, C=4 and CH=2 with alphabet A,B,C,CH: the total is 14,
            /// minus CH's 2, which gives 12.
            /// </summary>
            public int GetAllCount(List<SearchLetter> searchLettersDBList)
            {
                List<LetterGroup> source = GetLetterGroups();
                List<LetterGroup> list = (from l in source
                                          orderby l.Cardinality descending
                                          select l).ToList();
                // One group means all entries have the same length, so nothing is subtracted.
                if (list.Count == 1)
                {
                    return (from l in searchLettersDBList
                            select l.Count).Sum();
                }
                int num = (from l in searchLettersDBList
                           select l.Count).Sum();
                foreach (LetterGroup current in list)
                {
                    // The groups are sorted descending, so reaching cardinality 1 means every
                    // longer group has been handled.
                    if (current.Cardinality == 1)
                    {
                        break;
                    }
                    foreach (string current2 in current.Letters)
                    {
                        // Takes the first row whose StartsWith equals the letter, compared
                        // ignoring case in the invariant culture; its count is subtracted once for
                        // each alphabet entry that matches it.
                        SearchLetter searchLetter = (from l in searchLettersDBList
                                                     where string.Equals(l.StartsWith, current2, System.StringComparison.InvariantCultureIgnoreCase)
                                                     select l).FirstOrDefault<SearchLetter>();
                        if (searchLetter != null && (from l in searchLettersDBList
                                                     where l.StartsWith.StartsWith(current2.Substring(0, 1), System.StringComparison.InvariantCultureIgnoreCase)
                                                     select l).Any<SearchLetter>())
                        {
                            num -= searchLetter.Count;
                        }
                    }
                }
                return num;
            }
        }
        #endregion
    }
}
