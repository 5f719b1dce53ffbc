/*
 * Keeps the list of available languages and the translated texts of the active language, all read
 * as XML through EcFileManager.GlobalResFileIo. Init reads the language list once and makes its
 * first entry active. Assigning ActiveLanguageKey loads every text file of that language, and of
 * its fallback language if it has one, into two dictionaries keyed by text id. The indexer and
 * GetText look in the active dictionary, then the fallback one, then use a default. Read and parse
 * errors are logged through LogManager.GlobalLogger and leave any partly loaded data in place
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using EcResources.Logger;
using Strings;

namespace EcResources.Language
{
    public class EcLanguageManager
    {
        /// <summary>
        /// Refers to one of the items in Languages, and stays null until Init finds at least one
        /// language.
        /// </summary>
        private EcLanguageItem _activeLanguage;
        /// <summary>
        /// Init sets this after its first run, so later calls never reread the language list, even
        /// if the first read found nothing.
        /// </summary>
        private bool m_bInit;
        /// <summary>
        /// Null until LoadLanguageFile runs, and non-null afterwards even when the list stream is
        /// missing or unreadable.
        /// </summary>
        private Collection<EcLanguageItem> m_languages;
        /// <summary>
        /// Holds the active language's texts, and is null when no language is active or its files
        /// failed to load.
        /// </summary>
        private Dictionary<int, EcLanguageTextItem> _textDictionary;

        /// <summary>
        /// get active language
        /// </summary>
        public EcLanguageItem ActiveLanguageKey
        {
            get { return _activeLanguage; }
            set
            {
                // The comparison is by reference, so assigning the same item again does not reload
                // its texts.
                if (value == _activeLanguage)
                    return;

                _activeLanguage = value;

                // Setting null clears only the active item, while the previous language's
                // dictionaries stay and keep answering lookups.
                if (value != null)
                    LoadLanguageTextFile(value);
            }
        }

        /// <summary>
        /// Languages
        /// </summary>
        public Collection<EcLanguageItem> Languages
        {
            get { return m_languages; }
            private set { m_languages = value; }
        }

        /// <summary>
        /// 翻译词典
        /// </summary>
        public Dictionary<int, EcLanguageTextItem> TextDictionary
        {
            get { return _textDictionary; }
            private set { _textDictionary = value; }
        }

        /// <summary>
        /// 备份翻译词典
        /// </summary>
        private Dictionary<int, EcLanguageTextItem> TextDictionaryFallback { get; set; }

        /// <summary>
        /// id索引器
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public EcLanguageTextItem this[int id]
        {
            get
            {
                // The active language wins over the fallback, which only supplies ids that the
                // active files lack.
                if (TextDictionary != null && TextDictionary.ContainsKey(id))
                {
                    return TextDictionary[id];
                }
                else if (TextDictionaryFallback != null && TextDictionaryFallback.ContainsKey(id))
                {
                    return TextDictionaryFallback[id];
                }
                else
                {
                    // Both dictionaries missed, so GetText(id) can only return its default text
                    // built around the id.
                    EcLanguageTextItem eecLanguageTextItem = new EcLanguageTextItem { Text = GetText(id) };

                    // The default item is stored in the active dictionary, so later lookups of
                    // this id return the same object. With no active dictionary, a new item is
                    // built on every call.
                    if (TextDictionary != null)
                    {
                        TextDictionary.Add(id, eecLanguageTextItem);
                    }

                    return eecLanguageTextItem;
                }
            }
        }

        private static EcLanguageManager m_instance = null;

        /// <summary>
        /// EcLanguageManager
        /// </summary>
        public static EcLanguageManager Instance
        {
            get { return m_instance ?? (m_instance = new EcLanguageManager()); }
        }

        private EcLanguageManager()
        {
        }

        /// <summary>
        /// Init
        /// </summary>
        public void Init()
        {
            if (m_bInit)
                return;

            LoadLanguageFile();

            // An empty or unreadable list leaves ActiveLanguageKey null, so every lookup falls
            // through to default texts.
            if (Languages != null && Languages.Count > 0)
                ActiveLanguageKey = Languages[0];

            m_bInit = true;
        }

        /// <summary>
        /// 查找Item
        /// </summary>
        /// <param name="langId"></param>
        /// <returns></returns>
        public EcLanguageItem FindItemById(uint langId)
        {
            // Languages is null before Init, so calling this earlier throws a
            // NullReferenceException.
            foreach (var languageItem in Languages)
            {
                // When several items share a key, the first one in file order wins.
                if (languageItem.Key == langId)
                {
                    return languageItem;
                }
            }

            // An unknown id yields the active language, which may itself be null.
            return ActiveLanguageKey;
        }

        /// <summary>
        /// GetText
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetText(int id)
        {
            // The default text is entry 34, then the id in decimal, then entry 35.
            return GetText(id, StringTable.GetStringEntry34() + id + StringTable.GetStringEntry35());
        }

        /// <summary>
        /// GetText
        /// </summary>
        /// <param name="id"></param>
        /// <param name="defaultText"></param>
        /// <returns></returns>
        public string GetText(int id, string defaultText)
        {
            string ret;

            if (TextDictionary != null && TextDictionary.ContainsKey(id))
            {
                ret = TextDictionary[id].Text;
            }
            else if (TextDictionaryFallback != null && TextDictionaryFallback.ContainsKey(id))
            {
                ret = TextDictionaryFallback[id].Text;
            }
            else
            {
                // Unlike the indexer, a miss here returns defaultText without storing anything.
                ret = defaultText;
            }

            return ret;
        }

        private void LoadLanguageFile()
        {
            // Languages is reset before reading, so it is never null after this method, whichever
            // way it returns.
            Languages = new Collection<EcLanguageItem>();

            Stream readStream = null;
            try
            {
                readStream = EcFileManager.GlobalResFileIo.GetReadLanguagesStream();

                if (readStream == null)
                    return;

                // A parser exception, such as malformed XML or a bad fallback number, is caught
                // below. Languages added before the exception stay in the list.
                LoadLanguageFile(readStream);
                return;
            }
            catch (Exception e)
            {
                LogManager.GlobalLogger.LogException(StringTable.GetStringEntry36(), e);
                return;
            }
            finally
            {
                if (readStream != null)
                {
                    EcFileManager.GlobalResFileIo.ReleaseStream(readStream);
                }
            }
        }

        /// <summary>
        /// 载入语言文件
        /// </summary>
        /// <param name="readStream"></param>
        private void LoadLanguageFile(Stream readStream)
        {
            XmlReader languagesReader = XmlReader.Create(readStream);

            // MoveToContent stops on the root element and Read then moves past it, so only nodes
            // after the root start tag are checked against entry 37.
            languagesReader.MoveToContent();
            while (languagesReader.Read())
            {
                // If node type is an element
                if (languagesReader.NodeType == XmlNodeType.Element && languagesReader.Name == StringTable.GetStringEntry37())
                {
                    string id = languagesReader.GetAttribute(StringTable.GetStringEntry38());
                    string longName = languagesReader.GetAttribute(StringTable.GetStringEntry39());
                    string image = languagesReader.GetAttribute(StringTable.GetStringEntry40());
                    string fallBack = languagesReader.GetAttribute(StringTable.GetStringEntry41());
                    string fileFilter = languagesReader.GetAttribute(StringTable.GetStringEntry42());

                    // Zero means no fallback, because a fallback is only loaded when FallBack is
                    // above 0.
                    uint nFallBack = 0;
                    // This parse sits outside the try below, so a non-numeric value ends the whole
                    // read instead of skipping one element.
                    if (fallBack != null)
                        nFallBack = uint.Parse(fallBack);

                    fileFilter = fileFilter ?? StringTable.GetStringEntry43();
                    // An element with a missing or empty id is skipped silently. A non-numeric or
                    // out-of-range id is logged and skipped, and reading continues.
                    if (!string.IsNullOrEmpty(id))
                    {
                        try
                        {
                            Languages.Add(new EcLanguageItem
                            {
                                Key = uint.Parse(id),
                                Name = longName,
                                Image = image,
                                FallBack = nFallBack, 
                                FileFilter = fileFilter,
                            });
                        }
                        catch (Exception e)
                        {
                            LogManager.GlobalLogger.LogException(StringTable.GetStringEntry36(), e);
                        }
                    }
                }
            }
            languagesReader.Close();
        }

        private void LoadLanguageTextFile(EcLanguageItem lang)
        {
            // Both dictionaries are cleared first so that a failed load leaves lookups on default
            // texts rather than the previous language's texts.
            TextDictionary = null;
            TextDictionaryFallback = null;

            // If the active language fails to load, its fallback is not loaded either.
            if (!LoadLanguageTextFile(lang.Key, lang.FileFilter, out var tmpDictionary))
                return;

            TextDictionary = tmpDictionary;
                      
            if (lang.FallBack > 0)
            {
                // The fallback is read with the active language's file filter. If it fails, the
                // active texts stay and the fallback stays null.
                if (!LoadLanguageTextFile(lang.FallBack, lang.FileFilter, out var tmpDictionaryFallback))
                    return;

                TextDictionaryFallback = tmpDictionaryFallback;
            }
        }

        /// <summary>
        /// Merges every file that GetLanguageSet names into one dictionary, and an empty set gives
        /// true with an empty dictionary. It returns false when the set is null or any file throws,
        /// and the caller then ignores the dictionary.
        /// </summary>
        private bool LoadLanguageTextFile(uint langIndex, string fileFilter, out Dictionary<int, EcLanguageTextItem> dictionary)
        {
            dictionary = new Dictionary<int, EcLanguageTextItem>();

            var stringCollection = EcFileManager.GlobalResFileIo.GetLanguageSet(langIndex, fileFilter);
            if (stringCollection == null)
                return false;

            foreach(var name in stringCollection)
            {
                Stream readStream = null;
                try
                {
                    readStream = EcFileManager.GlobalResFileIo.GetReadLanguageStream(name);

                    if (readStream == null)
                        continue;

                    // Duplicate ids across files are logged and skipped by the parser, so the
                    // first file read keeps the id. HashSet enumeration order decides which file
                    // that is.
                    LoadLanguageTextFile(readStream, ref dictionary);
                    continue;
                }
                catch (Exception e)
                {
                    LogManager.GlobalLogger.LogException(StringTable.GetStringEntry44() + langIndex + StringTable.GetStringEntry45(), e);
                    // The finally block still releases the stream before this return completes.
                    return false;
                }
                finally
                {
                    if (readStream != null)
                    {
                        EcFileManager.GlobalResFileIo.ReleaseStream(readStream);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// LoadLanguageTextFile
        /// </summary>
        /// <param name="readStream"></param>
        /// <param name="dictionary"></param>
        private void LoadLanguageTextFile(Stream readStream, ref Dictionary<int, EcLanguageTextItem> dictionary)
        {          
            // Malformed XML throws to the caller, and entries added before the error remain in the
            // dictionary.
            XmlReader languageReader = XmlReader.Create(readStream);

            languageReader.MoveToContent();
            while (languageReader.Read())
            {
                // If node type is an element
                if (languageReader.NodeType == XmlNodeType.Element && languageReader.Name == StringTable.GetStringEntry46())
                {
                    string id = languageReader.GetAttribute(StringTable.GetStringEntry19());
                    string text = languageReader.GetAttribute(StringTable.GetStringEntry06());

                    if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(text))
                    {
                        string tooltip = languageReader.GetAttribute(StringTable.GetStringEntry47());
                        string toolTipCaption = languageReader.GetAttribute(StringTable.GetStringEntry48());
                        // The caption defaults to an empty string, while an empty tooltip becomes
                        // null.
                        toolTipCaption = toolTipCaption ?? string.Empty;
                        // Each occurrence of entry 49 in the text and tooltip is replaced by entry
                        // 50, and this happens before variables are expanded.
                        text = text.Replace(StringTable.GetStringEntry49(),
                                            StringTable.GetStringEntry50());
                        if (!string.IsNullOrEmpty(tooltip))
                        {
                            tooltip = tooltip.Replace(StringTable.GetStringEntry49(),
                                                      StringTable.GetStringEntry50());
                        }
                        else
                        {
                            tooltip = null;
                        }

                        text = EcOemDataManager.Instance.ReplaceVariables(text);
                        tooltip = EcOemDataManager.Instance.ReplaceVariables(tooltip);
                        toolTipCaption = EcOemDataManager.Instance.ReplaceVariables(toolTipCaption);

                        try
                        {
                            // Both a failed int.Parse and a duplicate key in Add throw into the
                            // catch, which logs the id and drops only this element.
                            int i = int.Parse(id);
                            dictionary.Add(i, new EcLanguageTextItem
                            {
                                Id = i,
                                Text = text,
                                Tooltip = tooltip,
                                TooltipCaption = toolTipCaption
                            });
                        }
                        catch (Exception e)
                        {
                            LogManager.GlobalLogger.LogException(StringTable.GetStringEntry44() + id + StringTable.GetStringEntry45(), e);
                        }
                    }
                }
            }
            languageReader.Close();
        }
    }
}
