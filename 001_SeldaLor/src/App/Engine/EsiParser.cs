/*
 * Reads an ESI XML stream through a schema-validating XmlReader and collects four outputs: a
 * fragment record, a list of resource entries, a list of tag entries and a list of referenced file
 * paths. ParseDocument resets the outputs through InitParserData and then passes every element
 * start and end node to ParseReader, which dispatches by node name. All dispatch targets share one
 * ParseState, and the Mode that one element leaves behind decides where a later
 * ParseComponentUtilityElement call stores its bytes. Found references go to the optional
 * reference handler and into the reference list. A base reference opens another file and runs it
 * through the same dispatch and state. Errors go into an ErrorLog, and only the first logged error
 * is reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using EcEniEngine;
using EcResources.Logger;
using Localization;
using Topology;

namespace App.Engine
{
    /// <summary>
    /// ESI parser class.
    /// </summary>
    internal class EsiParser
    {
        #region Properties

        /// <summary>
        /// Created once in the constructor and shared by ParseDocument and nested base-file reads.
        /// ReadBaseReference clears it before each base file, so what GetFirst reports there
        /// belongs to that file.
        /// </summary>
        private readonly ErrorLog mErrorLog;
        private CoreRoot mContext;
        private string mEsiCid;
        private string mEsiLanguageCode;
        private EcEsiManagerEsiReferenceHandler mEsiManagerEsiReferenceHandler;
        private EsiStreamStore mStreamStore;
        private EsiContext mResource;
        /// <summary>
        /// The result fields are filled by the parse methods and replaced with new objects by
        /// InitParserData at the start of each ParseDocument call.
        /// </summary>
        private FragmentRecord mResult;
        private List<ResourceEntry> mResources;
        private List<EsiTagInfo> mTags;
        private List<string> mReferences;

        private static IEcDataIo DataIo
        {
            // Fetched from CoreSession on every access. It is used to open and release the stream
            // of a base reference.
            get { return CoreSession.GetDataIo(); }
        }

        private CoreRoot Context
        {
            get { return mContext; }
            set { mContext = value; }
        }

        private string EsiCid
        {
            get { return mEsiCid; }
            set { mEsiCid = value; }
        }

        private string EsiLanguageCode
        {
            get { return mEsiLanguageCode; }
            set { mEsiLanguageCode = value; }
        }

        private EcEsiManagerEsiReferenceHandler EsiManagerEsiReferenceHandler
        {
            get { return mEsiManagerEsiReferenceHandler; }
            set { mEsiManagerEsiReferenceHandler = value; }
        }

        private EsiStreamStore StreamStore
        {
            get { return mStreamStore; }
            set { mStreamStore = value; }
        }

        private EsiContext Resource
        {
            get { return mResource; }
            set { mResource = value; }
        }

        /// <summary>
        /// Gets the parsed fragment record.
        /// </summary>
        public FragmentRecord GetResult()
        {
            return mResult;
        }

        /// <summary>
        /// Gets the parsed resource entries.
        /// </summary>
        public List<ResourceEntry> GetResources()
        {
            return mResources;
        }

        /// <summary>
        /// Gets the parsed tags.
        /// </summary>
        public List<EsiTagInfo> GetTags()
        {
            return mTags;
        }

        /// <summary>
        /// Gets the found Esi references.
        /// </summary>
        public List<string> GetReferences()
        {
            return mReferences;
        }
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="EsiParser"/> class.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="esiCid">ESI file name</param>
        /// <param name="esiLanguageCode">ESI language code</param>
        /// <param name="esiIndexHandler">ESI reference handler</param>
        /// <param name="streamStore">ESI stream store</param>
        public EsiParser(CoreRoot context, string esiCid, string esiLanguageCode, EcEsiManagerEsiReferenceHandler esiIndexHandler, EsiStreamStore streamStore = null)
        {
            // When AssertArgument returns true, the constructor returns at once, and every field,
            // including mErrorLog and the result lists, stays unset.
            if (InternalError.AssertArgument(context != null, Messages.Qo())) return;
            if (InternalError.AssertArgument(!string.IsNullOrEmpty(esiCid), Messages.QP())) return;
            if (InternalError.AssertArgument(!string.IsNullOrEmpty(esiLanguageCode), Messages.Qp())) return;

            // Context must be assigned before InitParserData runs, because that method calls
            // Context.CreateContext().
            Context = context;
            EsiCid = esiCid;
            EsiLanguageCode = esiLanguageCode;
            EsiManagerEsiReferenceHandler = esiIndexHandler;
            StreamStore = streamStore;
            mErrorLog = new ErrorLog();
            InitParserData();
        }


        /// <summary>
        /// Parse the info element.
        /// </summary>
        /// <param name="reader">Xml reader</param>
        /// <param name="state">Parsing state</param>
        private void ParseInfoElement(XmlReader reader, ParseState state)
        {
            // On the start tag, Mode becomes Resource so that the next component-utility element
            // stores its bytes as the fragment content. On the end tag, Mode becomes Empty, which
            // ParseComponentUtilityElement ignores.
            state.Mode = reader.NodeType == XmlNodeType.Element ? ParseMode.Resource : ParseMode.Empty;
            if (reader.NodeType != XmlNodeType.Element) return;
            // The attribute is read before ReadToDescendant moves the reader off this element,
            // because afterwards it could no longer be read from here.
            string apiVersion = reader.GetAttribute(Messages.QQ());
            reader.ReadToDescendant(Messages.ib());
            // The hash stored here is later compared with 2 in ParseExtItemElement. That check
            // only works if this info element comes before the ext items.
            uint hash = EniFileWriter.ReadUInt(reader.ReadString(), null, null);
            GetResult().SetHash(hash);
            // After ReadString, the reader moves on to the sibling element named Messages.Cb(),
            // and that element's text becomes the URL.
            reader.ReadToNextSibling(Messages.Cb());
            GetResult().SetUrl(reader.ReadString());
            int eniApiVersion;
            // The order is set only when the attribute exists and parses as an int. Otherwise it
            // keeps the 0 it got when InitParserData created the record.
            if (!string.IsNullOrEmpty(apiVersion) && int.TryParse(apiVersion, out eniApiVersion))
            {
                GetResult().SetOrder(eniApiVersion);
            }
        }

        /// <summary>
        /// Turns a parameter element into a resource entry keyed by the text of its first
        /// Messages.Cr() descendant, and makes that entry the current resource.
        /// </summary>
        private void ParseParameterElement(XmlReader reader, ParseState state)
        {
            // Tag mode on the start tag makes the next component-utility element write its bytes
            // onto state.CurrentResource. Content mode on the end tag is not handled there, so
            // later component elements are ignored.
            state.Mode = reader.NodeType == XmlNodeType.Element ? ParseMode.Tag : ParseMode.Content;
            if (reader.NodeType != XmlNodeType.Element) return;
            reader.ReadToDescendant(Messages.Cr());
            string key = reader.ReadString();
            // Entries are kept unique by key. An existing entry is reused as it is, and its
            // localized value is not read again.
            ResourceEntry resourceEntry = GetResources().FirstOrDefault(resource => resource.GetKey() == key);
            if (resourceEntry == null)
            {
                // New resource entry
                var newResourceEntry = new ResourceEntry();
                newResourceEntry.SetKey(key);
                resourceEntry = newResourceEntry;
                string localizedValue = null;
                // The value is picked from sibling Messages.Cb() elements. The first one with a
                // non-empty language attribute becomes the default, and the loop stops at the
                // first whose language equals EsiLanguageCode. Example: languages A then B with
                // EsiLanguageCode B gives B's text; with EsiLanguageCode C it gives A's text; with
                // no language attributes the value stays null.
                while (reader.ReadToNextSibling(Messages.Cb()))
                {
                    string languageCid = reader.GetAttribute(Messages.Qq());
                    string localizedName = reader.ReadString();
                    if (!string.IsNullOrEmpty(languageCid))
                    {
                        if (localizedValue == null)
                            localizedValue = localizedName; // first localized name set as default
                        if (languageCid.Equals(EsiLanguageCode))
                        {
                            localizedValue = localizedName;
                            break;
                        }
                    }
                }
                resourceEntry.SetValue(localizedValue);
                GetResources().Add(resourceEntry);
            }
            // This is set for reused entries too, so component data after a repeated key is
            // written onto the existing entry.
            state.CurrentResource = resourceEntry;
        }

        /// <summary>
        /// Sets the parsing mode for an attribute element.
        /// </summary>
        /// <param name="reader">Xml reader</param>
        /// <param name="state">Parsing state</param>
        private void ParseAttributeElement(XmlReader reader, ParseState state)
        {
            // Neither Attribute nor Unknown is handled in ParseComponentUtilityElement. After this
            // element, component data is dropped until another element changes Mode.
            state.Mode = reader.NodeType == XmlNodeType.Element ? ParseMode.Attribute : ParseMode.Unknown;
        }

        /// <summary>
        /// Returns the bytes for a component element. It takes them from the stream store when
        /// possible and otherwise falls back to EcXmlUtility.ParseImage.
        /// </summary>
        private byte[] ReadSloFile(string fileType, string data, string filePath = null)
        {
            // A null type or null data yields null without touching the store or ParseImage.
            if (fileType == null || data == null) return null;
            // The store is consulted only for elements of type Messages.QX(), and only when a
            // store was passed to the constructor.
            if (fileType.Equals(Messages.QX()) && StreamStore != null)
            {
                try
                {
                    // Data is resolved against the directory of filePath, which callers pass as
                    // EsiCid. When GetDirectoryName returns null, Messages.N() is used as the
                    // directory. Example: filePath in folder d and data f.bin gives the key formed
                    // by Path.Combine of d and f.bin.
                    string substring = Path.Combine(Path.GetDirectoryName(filePath) ?? Messages.N(), data);
                    // When the combined path is not in the store, the bare file name is tried
                    // instead. For the example above that is f.bin.
                    if (!StreamStore.Contains(substring))
                    {
                        var filename = Path.GetFileName(substring);
                        if (StreamStore.Contains(filename)) substring = filename;
                    }
                    if (StreamStore.Contains(substring))
                    {
                        // The stored stream is copied into a new MemoryStream, and its contents
                        // are returned as a byte array.
                        var targetMemoryStream = new MemoryStream();
                        EniFileWriter.CopyStream(StreamStore[substring], targetMemoryStream);
                        return targetMemoryStream.ToArray();
                    }
                }
                catch (Exception)
                {
                    // sufficient to do nothing here
                }
            }
            // Use base implementation
            return EcEniEngine.EcXmlUtility.ParseImage(Resource, fileType, data, EsiCid);
        }

        /// <summary>
        /// Turns an ext item element at depth 3 into a tag entry. It reads the type, the reference
        /// attributes and the text, then scans the child elements for variables, headers, fallback,
        /// condition and content.
        /// </summary>
        private void ParseExtItemElement(XmlReader reader, ParseState state)
        {
            // Other depths and end tags return at once. Neither Mode nor ElementCount changes
            // then.
            if (reader.Depth != 3) return;
            if (reader.NodeType != XmlNodeType.Element) return;
            // Header mode is set before any early return below, so the next component-utility
            // element writes to state.CurrentTag.
            state.Mode = ParseMode.Header;
            string extItemType = null;
            // Every attribute of the ext item is scanned. If the type attribute appears more than
            // once, its last value wins.
            while (reader.MoveToNextAttribute())
            {

                if (reader.Name.Equals(Messages.nE()))
                {
                    extItemType = reader.Value;
                }
            }
            // The reader jumps to the next element named Messages.Cr() in document order. That
            // element's attributes give refId and refType, and its text gives the data.
            reader.ReadToFollowing(Messages.Cr());
            bool isUsingRefId = false;
            uint refId = 0;
            uint refType = 0;
            while (reader.MoveToNextAttribute())
            {

                if (reader.Name.Equals(Messages.nF()))
                {
                    isUsingRefId = true;
                    refId = EniFileWriter.ReadUInt(reader.Value, null, null);
                }
                if (reader.Name.Equals(Messages.nf()))
                {
                    refType = EniFileWriter.ReadUInt(reader.Value, null, null);
                }
            }
            string data = reader.ReadString();

            // Without the ref id attribute, the entry is kept only when the data starts with
            // Messages.QR() and the fragment hash is 2. Otherwise the element is counted and
            // dropped.
            if (!isUsingRefId)
            {
                if (data.StartsWith(Messages.QR()) && GetResult().GetHash() == 2)
                {
                    // Substring(2) drops the first two characters. Example: data made of that
                    // prefix plus "15" yields "15", which is then formatted and parsed into refId.
                    string substring = data.Substring(2);
                    uint invariId;
                    if (!uint.TryParse(substring, out invariId))
                    {
                        // Skipped items still increase ElementCount. Later tags therefore keep
                        // positions that count every ext item seen at depth 3.
                        state.ElementCount++;
                        return;
                    }
                    substring = string.Format(Messages.Qr(), invariId);
                    // The formatted number is wrapped in Messages.QS() and Messages.Qs() and
                    // parsed by ReadUInt. The result becomes the tag's source hash.
                    refId = EniFileWriter.ReadUInt(Messages.QS() + substring + Messages.Qs(), null, null);
                }
                else
                {
                    state.ElementCount++;
                    return;
                }
            }

            // Data equal to Messages.QT() replaces the type read from the attribute with
            // Messages.Qt().
            if (data.Equals(Messages.QT()))
            {
                extItemType = Messages.Qt();
            }

            var tag = new EsiTagInfo();
            tag.SetSourceHash(refId);
            tag.SetTargetHash(refType);
            tag.SetText(data);
            // The position is the number of depth-3 ext items seen before this one. Example: the
            // third item, after one skipped item, gets position 2.
            tag.SetPosition(state.ElementCount);
            tag.SetId(extItemType);
            string fallback = null;
            // Content defaults to Messages.N() when no content element is found, while fallback
            // and condition stay null.
            string content = Messages.N();
            string condition = null;

            // This reads ahead through the child elements until a content element is found. That
            // content element, or the end of this entry, ends the scan.
            bool skipped = false;
            // The skipped flag lets the loop handle the node that Skip has already moved to,
            // without calling Read again and losing that node.
            while (skipped || reader.Read())
            {
                skipped = false;
                // Reaching depth 3 or less means the reader has left this item's subtree, either
                // at its end tag or at a later node, so the scan stops there.
                if (reader.Depth <= 3) break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string nodeName = reader.Name;
                    if (nodeName.Equals(Messages.QU()))
                    {
                        var variable = new EsiTagInfo.VariableBinding();
                        // Variables and headers take their name and value from the same two
                        // attribute names that gave refId and refType above.
                        variable.SetName(reader.GetAttribute(Messages.nF()));
                        variable.SetValue(reader.GetAttribute(Messages.nf()));
                        tag.GetVariables().Add(variable);
                    }
                    else if (nodeName.Equals(Messages.Qu()))
                    {
                        var header = new EsiTagInfo.HeaderEntry();
                        header.SetName(reader.GetAttribute(Messages.nF()));
                        header.SetValue(reader.GetAttribute(Messages.nf()));
                        header.SetPrefix(reader.GetAttribute(Messages.QV()));
                        header.SetSuffix(reader.GetAttribute(Messages.Qv()));
                        tag.GetHeaders().Add(header);
                    }
                    else if (nodeName.Equals(Messages.Cb()))
                    {
                        // The fallback follows the language rule used for parameters, except that
                        // the scan does not stop at a match. The first text with a language
                        // attribute is the default, and every later match overwrites it, so the
                        // last matching one wins.
                        string languageCid = reader.GetAttribute(Messages.Qq());
                        string localizedName = reader.ReadString();
                        if (!string.IsNullOrEmpty(languageCid))
                        {
                            if (fallback == null)
                                fallback = localizedName; // first localized name set as default
                            if (languageCid.Equals(EsiLanguageCode))
                            {
                                fallback = localizedName;
                            }
                        }

                    }
                    else if (nodeName.Equals(Messages.QW()))
                    {
                        // The condition uses the same rule as the fallback: first language-tagged
                        // text as default, last match to EsiLanguageCode wins.
                        string languageCid = reader.GetAttribute(Messages.Qq());
                        string localizedName = reader.ReadString();
                        if (!string.IsNullOrEmpty(languageCid))
                        {
                            if (condition == null)
                                condition = localizedName; // first localized name set as default
                            if (languageCid.Equals(EsiLanguageCode))
                            {
                                condition = localizedName;
                            }
                        }
                    }
                    else if (nodeName.Equals(Messages.mK()))
                    {
                        // Skip passes over the whole subtree of this element. If the next node is
                        // a Messages.Qw() element, its text becomes the content. Otherwise that
                        // node is handled in the next iteration.
                        reader.Skip();
                        if (!reader.Name.Equals(Messages.Qw()))
                        {
                            skipped = true;
                            continue;
                        }
                        content = reader.ReadString();
                        break;
                    }
                    else if (nodeName.Equals(Messages.Qw()))
                    {
                        content = reader.ReadString();
                        break;
                    }
                }
            }
            // The tag is stored even when no child elements were found. It becomes
            // state.CurrentTag, so a following component element in Header mode writes its bytes
            // onto it.
            tag.SetFallback(fallback);
            tag.SetCondition(condition);
            tag.SetContent(content);
            GetTags().Add(tag);
            state.CurrentTag = tag;
            state.ElementCount++;
        }

        /// <summary>
        /// Parse the Xml.
        /// </summary>
        /// <param name="reader">Xml reader</param>
        /// <param name="state">Parsing state</param>
        private void ParseReader(XmlReader reader, ParseState state)
        {
            // Called for both start and end nodes. On an end node, ReadString returns an empty
            // string, which ReadEsiReference ignores, so the reference branches act only on start
            // tags.
            string nodeName = reader.Name;
            if (nodeName == Messages.Qx())
            {
                ReadEsiReference(EcXmlUtility.FixPlatformPath(reader.ReadString()));
            }
            else if (nodeName == Messages.QY())
            {
                ReadEsiReference(EcXmlUtility.FixPlatformPath(reader.ReadString()));
            }
            else if (nodeName == Messages.Qy())
            {
                // A base reference does not just record a path. ReadBaseReference opens and parses
                // that file with this same state.
                ReadBaseReference(state, reader.ReadString());
            }
            else if (nodeName == Messages.LK())
            {
                // Only the attribute named Messages.Qz() is taken from this element. The first
                // match is reported and the method returns.
                while (reader.MoveToNextAttribute())
                {
                    if (reader.Name.Equals(Messages.Qz()))
                    {
                        ReadEsiReference(EcXmlUtility.FixPlatformPath(reader.Value));
                        return;
                    }
                }
            }
            else if (nodeName == Messages.Kt())
            {
                ParseInfoElement(reader, state);
            }
            else if (nodeName == Messages.mQ())
            {
                ParseParameterElement(reader, state);
            }
            else if (nodeName == Messages.LP())
            {
                ParseExtItemElement(reader, state);
            }
            else if (nodeName == Messages.LA())
            {
                ParseAttributeElement(reader, state);
            }
            else if (nodeName == Messages.QZ() || nodeName == Messages.LQ() || nodeName == Messages.QX())
            {
                ParseComponentUtilityElement(reader, state);
            }
        }

        /// <summary>
        /// Parse an SLO element from Xml node depending on the parsing mode.
        /// </summary>
        /// <param name="reader">Xml reader</param>
        /// <param name="state">Parsing state</param>
        private void ParseComponentUtilityElement(XmlReader reader, ParseState state)
        {
            // End tags are ignored. What happens to a start tag depends on the Mode left by the
            // last info, parameter, ext item or attribute element.
            if (reader.NodeType != XmlNodeType.Element) return;
            ParseMode dstate = state.Mode;
            string name;
            string data;
            switch (dstate)
            {
                case ParseMode.Resource:
                    // Switching to Variable means only the first component element after an info
                    // element sets the fragment content, because Variable is not handled in this
                    // switch.
                    state.Mode = ParseMode.Variable;
                    name = reader.Name;
                    data = reader.ReadString();
                    if (name.Equals(Messages.QX()))
                    {
                        // For Messages.QX() elements, the path is fixed for the platform and
                        // reported as a reference before the bytes are read, even if no bytes are
                        // found.
                        data = EcXmlUtility.FixPlatformPath(data);
                        ReadEsiReference(data);
                    }
                    // EsiCid is passed as filePath, so store lookups resolve relative to the
                    // directory of the ESI file itself.
                    GetResult().SetContent(ReadSloFile(name, data, EsiCid));
                    break;
                case ParseMode.Header:
                    // In Header mode, Mode is not changed here. Several component elements after
                    // one ext item each overwrite that tag's data, and the last one is kept.
                    if (state.CurrentTag != null)
                    {
                        name = reader.Name;
                        data = reader.ReadString();
                        if (name.Equals(Messages.QX()))
                        {
                            data = EcXmlUtility.FixPlatformPath(data);
                            ReadEsiReference(data);
                        }
                        state.CurrentTag.SetData(ReadSloFile(name, data, EsiCid));
                    }
                    break;
                case ParseMode.Tag:
                    // Tag mode behaves like Header mode, but the bytes go to the current resource
                    // entry instead of the current tag.
                    if (state.CurrentResource != null)
                    {
                        name = reader.Name;
                        data = reader.ReadString();
                        if (name.Equals(Messages.QX()))
                        {
                            data = EcXmlUtility.FixPlatformPath(data);
                            ReadEsiReference(data);
                        }
                        state.CurrentResource.SetData(ReadSloFile(name, data, EsiCid));
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads a new Esi reference.
        /// </summary>
        /// <param name="reference"></param>
        private void ReadEsiReference(string reference)
        {
            // Null or empty references are dropped. Any other reference is passed to the handler
            // first and then appended, and duplicates are kept.
            if (string.IsNullOrEmpty(reference)) return;
            if (EsiManagerEsiReferenceHandler != null)
            {
                EsiManagerEsiReferenceHandler.OnEsiReferenceFound(EsiCid, reference);
            }
            GetReferences().Add(reference);
        }

        /// <summary>
        /// Reads the base file reference.
        /// </summary>
        /// <param name="state">Parsing state</param>
        /// <param name="reference"></param>
        private void ReadBaseReference(ParseState state, string reference)
        {
            // The ESI file name is the base against which GetReadRelativeFileStream resolves the
            // relative reference.
            string buffer = EsiCid;
            reference = EcXmlUtility.FixPlatformPath(reference);
            // The reference is recorded before the file is opened, so it appears in the list even
            // when reading fails.
            ReadEsiReference(reference);
            mErrorLog.Clear();
            var esiSchemaSets = EsiCache.GetInstance().GetSchemaSets(EsiCache.SchemaKind.Base);
            // Schema sets are tried in order. The break at the end ends the loop after the first
            // set whose read succeeds or is reported as failed. Only a validation exception on a
            // set other than the last one moves on to the next set. Example: with three sets, a
            // validation error on the first tries the second, and a missing file on the second is
            // reported and ends the loop.
            foreach (var schemaSet in esiSchemaSets)
            {
                var readerSettings = new XmlReaderSettings
                    {
                        ValidationType = ValidationType.Schema,
                        IgnoreWhitespace = true,
                        IgnoreComments = true,
                        ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings,
                    };
                readerSettings.Schemas.Add(schemaSet);
                XmlReader reader = null;
                Stream stream = null;
                try
                {
                    stream = DataIo.GetReadRelativeFileStream(reference, buffer);
                    // A missing stream is turned into an exception so that it takes the same
                    // logging and reporting path as a parse error.
                    if (stream == null) throw new FileNotFoundException();
                    reader = XmlReader.Create(stream, readerSettings);
                    // Reading starts below the first Messages.Ko() element. Its nodes go through
                    // ParseReader with the caller's state, so they add to the same results and can
                    // change Mode.
                    reader.ReadToDescendant(Messages.Ko());
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement)
                        {
                            ParseReader(reader, state);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Position 0, 0 is reported when the reader is null or has no line
                    // information.
                    int lineNum = 0, linePosition = 0;
                    if (reader is IXmlLineInfo)
                    {
                        var infoReader = (IXmlLineInfo)reader;
                        if (infoReader.HasLineInfo())
                        {
                            lineNum = infoReader.LineNumber;
                            linePosition = infoReader.LinePosition;
                        }
                    }
                    mErrorLog.Add(lineNum, linePosition, ex);

                    // Identity comparison with the last array element tells whether another schema
                    // set remains to be tried.
                    if (!ReferenceEquals(schemaSet, esiSchemaSets[esiSchemaSets.Length - 1]) && ex is XmlSchemaValidationException)
                    {
                        continue;
                    }

                    // GetFirst returns the earliest error logged since the Clear above. That can
                    // come from an earlier schema set rather than from the exception just caught.
                    mErrorLog.GetFirst(out lineNum, out linePosition, out ex);
                    // The handler takes precedence. Without one, a parsing warning is published
                    // through Context with the reference, message and position.
                    if (EsiManagerEsiReferenceHandler != null)
                    {
                        EsiManagerEsiReferenceHandler.OnInvalidEsiReferenceFound(EsiCid, reference, lineNum, linePosition, ex.Message);
                    }
                    else if (Context != null)
                    {
                        Context.Publish(EcEniEngineCode.EWrnParsingExtModuleFailed, new object[] { reference, ex.Message, lineNum, linePosition });
                    }
                }
                finally
                {
                    // The finally block also runs when the catch continues to the next schema set,
                    // so each attempt closes its reader and releases its stream.
                    if (reader != null) reader.Close();
                    DataIo.ReleaseStream(stream);
                }
                break;
            }
        }

        /// <summary>
        /// Initializes the parser data.
        /// </summary>
        private void InitParserData()
        {
            // New objects are created instead of clearing the old ones. Lists handed out earlier
            // through the getters keep the previous parse's results.
            mResult = new FragmentRecord();
            mResources = new List<ResourceEntry>();
            mTags = new List<EsiTagInfo>();
            mReferences = new List<string>();

            // This context is stored as Resource and passed to EcXmlUtility.ParseImage whenever
            // ReadSloFile cannot serve the data from the stream store.
            var rb = new EsiContext();
            rb.ReadMode = EsiContext.XmlReadMode.A;
            rb.FilePath = EsiCid;
            rb.Language = EsiLanguageCode;
            // Context must be non-null here, because CreateContext is called on it without a
            // check.
            rb.Context = Context.CreateContext();
            Resource = rb;
        }

        #endregion

        #region Public Methods

        /// <summary>Parse the Esi file.</summary>
        public void ParseDocument(XmlSchemaSet schemaSet, Stream stream, bool booleanValue, out bool otherCallback)
        {
            // otherCallback becomes true only when a schema validation error occurs while
            // booleanValue is false. In that case the method returns without reporting, and the
            // results hold whatever was parsed before the error.
            otherCallback = false;
            InitParserData();
            XmlReader reader = null;

            // Fragment mode is not handled by ParseComponentUtilityElement, so component elements
            // before the first info, parameter or ext item store nothing.
            var parsingState = new ParseState { Mode = ParseMode.Fragment };
            var readerSettings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema,
                ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings,
                IgnoreWhitespace = true,
                IgnoreComments = true
            };

            // A null schemaSet adds no schemas to the reader settings.
            if (schemaSet != null)
            {
                readerSettings.Schemas.Add(schemaSet);
            }

            try
            {
                // Read the Xml document
                reader = XmlReader.Create(stream, readerSettings);
                while (reader.Read())
                {
                    // Parse the read node
                    if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement)
                    {
                        ParseReader(reader, parsingState);
                    }
                }
            }
            catch (Exception ex)
            {
                int lineNum = 0, linePosition = 0;
                if (reader is IXmlLineInfo)
                {
                    var infoReader = (IXmlLineInfo)reader;
                    if (infoReader.HasLineInfo())
                    {
                        lineNum = infoReader.LineNumber;
                        linePosition = infoReader.LinePosition;
                    }
                }
                mErrorLog.Add(lineNum, linePosition, ex);

                // Any other exception, or a validation error while booleanValue is true, falls
                // through to the report below.
                if (!booleanValue && ex is XmlSchemaValidationException)
                {
                    otherCallback = true;
                    return;
                }

                // The first logged error is reported. The log is not cleared by ParseDocument, so
                // that may be an entry from an earlier base-file read.
                mErrorLog.GetFirst(out lineNum, out linePosition, out ex);
                if (EsiManagerEsiReferenceHandler != null)
                {
                    EsiManagerEsiReferenceHandler.OnInvalidEsiFound(EsiCid, lineNum, linePosition, ex.Message);
                }
                else
                {
                    // Without a handler, the error is written to the global logger with the file
                    // name and position.
                    LogManager.GlobalLogger.LogException(string.Format(Messages.qA(), EsiCid, lineNum, linePosition), ex);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
                // The caller's stream is rewound but not closed, so it must be seekable, and the
                // caller keeps ownership of it.
                stream.Position = 0;
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Esi Parser fragment record.
        /// </summary>
        public class FragmentRecord
        {
            /// <summary>
            /// Set from the info element's descendant. ParseExtItemElement checks it for the value
            /// 2 before it derives ref ids from the text.
            /// </summary>
            private uint mHash;
            private string mUrl;
            /// <summary>
            /// Taken from the info element's attribute when that attribute parses as an int,
            /// otherwise 0.
            /// </summary>
            private int mOrder;
            /// <summary>
            /// The bytes of the first component element that follows an info element, as returned
            /// by ReadSloFile.
            /// </summary>
            private byte[] mContent;

            public uint GetHash()
            {
                return mHash;
            }

            public void SetHash(uint value)
            {
                mHash = value;
            }

            public string GetUrl()
            {
                return mUrl;
            }

            public void SetUrl(string value)
            {
                mUrl = value;
            }

            public int GetOrder()
            {
                return mOrder;
            }

            public void SetOrder(int value)
            {
                mOrder = value;
            }

            public byte[] GetContent()
            {
                return mContent;
            }

            public void SetContent(byte[] value)
            {
                mContent = value;
            }
        }

        /// <summary>
        /// Esi Parser resource entry.
        /// </summary>
        public class ResourceEntry
        {
            /// <summary>
            /// The key is unique within the parser's resource list, because ParseParameterElement
            /// reuses an existing entry with an equal key.
            /// </summary>
            private string mKey;
            /// <summary>
            /// The localized text chosen for EsiLanguageCode, or the first language-tagged text, or
            /// null.
            /// </summary>
            private string mValue;
            private byte[] mData;

            public string GetKey()
            {
                return mKey;
            }

            public void SetKey(string value)
            {
                mKey = value;
            }

            public string GetValue()
            {
                return mValue;
            }

            public void SetValue(string value)
            {
                mValue = value;
            }

            public byte[] GetData()
            {
                return mData;
            }

            public void SetData(byte[] value)
            {
                mData = value;
            }
        }

        /// <summary>
        /// Esi Parser tag data.
        /// </summary>
        public class EsiTagInfo
        {
            /// <summary>
            /// The source hash holds the parsed ref id, and the target hash holds the ref type, or
            /// 0 when that attribute is missing.
            /// </summary>
            private uint mSourceHash;
            private uint mTargetHash;
            private string mText;
            /// <summary>
            /// The count of depth-3 ext items that came before this one, skipped ones included.
            /// </summary>
            private uint mPosition;
            private string mId;
            private string mFallback;
            private string mCondition;
            /// <summary>
            /// Holds Messages.N() when the item has no content element.
            /// </summary>
            private string mContent;
            /// <summary>
            /// Bytes from a component element read while this tag was the current tag in Header
            /// mode.
            /// </summary>
            private byte[] mData;
            private List<VariableBinding> mVariables;
            private List<HeaderEntry> mHeaders;

            public uint GetSourceHash()
            {
                return mSourceHash;
            }

            public void SetSourceHash(uint value)
            {
                mSourceHash = value;
            }

            public uint GetTargetHash()
            {
                return mTargetHash;
            }

            public void SetTargetHash(uint value)
            {
                mTargetHash = value;
            }

            public string GetText()
            {
                return mText;
            }

            public void SetText(string value)
            {
                mText = value;
            }

            public uint GetPosition()
            {
                return mPosition;
            }

            public void SetPosition(uint value)
            {
                mPosition = value;
            }

            public string GetId()
            {
                return mId;
            }

            public void SetId(string value)
            {
                mId = value;
            }

            public string GetFallback()
            {
                return mFallback;
            }

            public void SetFallback(string value)
            {
                mFallback = value;
            }

            public string GetCondition()
            {
                return mCondition;
            }

            public void SetCondition(string value)
            {
                mCondition = value;
            }

            public string GetContent()
            {
                return mContent;
            }

            public void SetContent(string value)
            {
                mContent = value;
            }

            public byte[] GetData()
            {
                return mData;
            }

            public void SetData(byte[] value)
            {
                mData = value;
            }

            public List<VariableBinding> GetVariables()
            {
                return mVariables;
            }

            public void SetVariables(List<VariableBinding> value)
            {
                mVariables = value;
            }

            public List<HeaderEntry> GetHeaders()
            {
                return mHeaders;
            }

            public void SetHeaders(List<HeaderEntry> value)
            {
                mHeaders = value;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="EsiTagInfo"/> class.
            /// </summary>
            public EsiTagInfo()
            {
                // Both lists are created here, so the parser can add variables and headers without
                // null checks.
                SetVariables(new List<VariableBinding>());
                SetHeaders(new List<HeaderEntry>());
            }

            /// <summary>
            /// Esi Parser variable binding.
            /// </summary>
            public class VariableBinding
            {
                /// <summary>
                /// Name and value come from the same two attribute names that hold the ref id and
                /// ref type on the ext item's reference element.
                /// </summary>
                private string mName;
                private string mValue;

                public string GetName()
                {
                    return mName;
                }

                public void SetName(string value)
                {
                    mName = value;
                }

                public string GetValue()
                {
                    return mValue;
                }

                public void SetValue(string value)
                {
                    mValue = value;
                }
            }

            /// <summary>
            /// Esi Parser header entry.
            /// </summary>
            public class HeaderEntry
            {
                /// <summary>
                /// Besides name and value, a header keeps prefix and suffix from the Messages.QV()
                /// and Messages.Qv() attributes, and each may be null.
                /// </summary>
                private string mName;
                private string mValue;
                private string mPrefix;
                private string mSuffix;

                public string GetName()
                {
                    return mName;
                }

                public void SetName(string value)
                {
                    mName = value;
                }

                public string GetValue()
                {
                    return mValue;
                }

                public void SetValue(string value)
                {
                    mValue = value;
                }

                public string GetPrefix()
                {
                    return mPrefix;
                }

                public void SetPrefix(string value)
                {
                    mPrefix = value;
                }

                public string GetSuffix()
                {
                    return mSuffix;
                }

                public void SetSuffix(string value)
                {
                    mSuffix = value;
                }
            }
        }

        /// <summary>
        /// Esi parser internal class for parsing state.
        /// </summary>
        private class ParseState
        {
            /// <summary>
            /// Counts depth-3 ext item start tags, kept or skipped, and supplies each tag's
            /// position.
            /// </summary>
            public uint ElementCount;
            /// <summary>
            /// The current parsing mode.
            /// </summary>
            public ParseMode Mode;
            /// <summary>
            /// The current resource and current tag each hold the last one set. Nothing in this
            /// class resets them during a parse, including across a nested base file.
            /// </summary>
            public ResourceEntry CurrentResource;
            public EsiTagInfo CurrentTag;
        }

        private enum ParseMode
        {
            /// <summary>
            /// Only Resource, Header and Tag make ParseComponentUtilityElement store bytes. Every
            /// other value makes component elements ignored.
            /// </summary>
            Fragment = 0,
            Resource = 1,
            Empty = 2,
            Tag = 3,
            Content = 4,
            Variable = 5,
            Header = 6,
            Attribute = 7,
            Unknown = 8
        }
            #endregion
    }
}
