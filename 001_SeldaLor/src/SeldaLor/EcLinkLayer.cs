/*
 * Base type for the selectable link layers and the static registry of which ones are available.
 * LoadOptions parses an embedded XML resource into descriptors once and caches them.
 * GetSupportedLinkLayers builds three built-in layers plus one general layer per descriptor, keeps
 * those whose IsSupported returns true, and caches their names. Subclasses supply the name, the
 * availability test and the native link parameters, and use GetLibName to locate their library.
 * Both caches are filled on first use and never cleared.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using EcEniEngine;
using EcResources;
using EcWrapperDotNet;
using System.Linq;

namespace SeldaLor
{
    public abstract class EcLinkLayer
    {
        #region LOCAL TYPES
        /// <summary>
        /// One entry read from a LinkLayerOptions element. Id comes from Priority, TypeName from
        /// Name, DisplayName from Description, Location from OptionalValues and Variant from
        /// OptionalValuesDescription. The nested LinkLayerOption parameters are added to it as they
        /// are read.
        /// </summary>
        private class LinkLayerDescriptor
        {
            private uint m_id;
            private string m_typeName;
            private string m_displayName;
            private string m_location;
            private string m_variant;
            private List<LinkLayerParameter> m_parameters;

            /// <summary>
            /// Starts with an empty parameter list so the parser can append to it directly.
            /// </summary>
            public LinkLayerDescriptor()
            {
                this.SetParameters(new List<LinkLayerParameter>());
            }

            public uint GetId() {
                return m_id;
            }

            public void SetId(uint value) {
                m_id = value;
            }

            public string GetTypeName() {
                return m_typeName;
            }

            public void SetTypeName(string value) {
                m_typeName = value;
            }

            public string GetDisplayName() {
                return m_displayName;
            }

            public void SetDisplayName(string value) {
                m_displayName = value;
            }

            public string GetLocation() {
                return m_location;
            }

            public void SetLocation(string value) {
                m_location = value;
            }

            public string GetVariant() {
                return m_variant;
            }

            public void SetVariant(string value) {
                m_variant = value;
            }

            public List<LinkLayerParameter> GetParameters() {
                return m_parameters;
            }

            public void SetParameters(List<LinkLayerParameter> value) {
                m_parameters = value;
            }

            public override string ToString() {
                return string.Format("{0} ({1})", GetTypeName(), GetDisplayName());
            }
        }

        /// <summary>
        /// A Name and Description pair read from one LinkLayerOption element that is nested under a
        /// descriptor.
        /// </summary>
        private class LinkLayerParameter
        {
            private string m_name;
            private string m_value;

            public string GetName2() {
                return m_name;
            }

            public void SetName(string value) {
                m_name = value;
            }

            public string GetValue() {
                return m_value;
            }

            public void SetValue(string value) {
                m_value = value;
            }

            public override string ToString() {
                return string.Format("{0}: {1}", GetName2(), GetValue());
            }
        }
        #endregion

        #region CONSTRUCTION
        /// <summary>
        /// Maps a library base name to the platform's file name: "Foo" becomes "Foo.dll" on
        /// Windows, "libFoo.dylib" on macOS and "libFoo.so" on any other platform.
        /// </summary>
        protected static string GetLibName(string name) {
            switch(EcXmlUtility.GetOsPlatform()) {
                case EcXmlUtility.EOsPlatform.Win: return string.Format("{0}.dll", name);
                case EcXmlUtility.EOsPlatform.Mac: return string.Format("lib{0}.dylib", name);
                default: return string.Format("lib{0}.so", name);
            }
        }

        /// <summary>
        /// Returns the cached descriptors and parses the resource only until one parse completes.
        /// If the resource is missing, it returns null without caching, so a later call tries
        /// again.
        /// </summary>
        private static LinkLayerDescriptor[] LoadOptions() {
            if(s_genericLinkLayers == null) {
                List<LinkLayerDescriptor> list = new List<LinkLayerDescriptor>();
                LinkLayerDescriptor llItem = null;

                // Load embedded XML blob
                Stream stream = EcResourcesHelper.GetEmbeddedResourceStream(ProgInfo.NamespaceSeldaLor, "LinkLayerConfig.xml");
                if(stream == null) {
                    return null;
                }

                try {

                using(XmlReader reader = XmlReader.Create(stream)) {
                    // MoveToContent stops on the root element and the first Read moves past it, so
                    // the root element's own name is never matched below.
                    reader.MoveToContent();
                    while(reader.Read()) {
                        switch(reader.NodeType) {
                            case XmlNodeType.Element: {
                                // Each LinkLayerOptions element opens a new descriptor, and the
                                // LinkLayerOption elements after it attach to that descriptor.
                                // Option elements seen before any descriptor are dropped.
                                if(reader.Name.Equals("LinkLayerOptions")) {
                                    LinkLayerDescriptor item = new LinkLayerDescriptor();
                                    item.SetId(EcXmlUtility.ParseUint(reader.GetAttribute("Priority")));
                                    item.SetTypeName(reader.GetAttribute("Name"));
                                    item.SetDisplayName(reader.GetAttribute("Description"));
                                    item.SetLocation(reader.GetAttribute("OptionalValues"));
                                    item.SetVariant(reader.GetAttribute("OptionalValuesDescription"));
                                    llItem = item;
                                    list.Add(llItem);
                                } else if(reader.Name.Equals("LinkLayerOption") && llItem != null) {
                                    LinkLayerParameter item = new LinkLayerParameter();
                                    item.SetName(reader.GetAttribute("Name"));
                                    item.SetValue(reader.GetAttribute("Description"));
                                    llItem.GetParameters().Add(item);
                                }
                            } break;
                        }
                    }
                }

                } catch(Exception ex) {
                    // A parse error is only reported. The descriptors read before it are still
                    // cached below, so the parse is not attempted again.
                    EcResources.Logger.InternalError.Assert(false, ex.Message);
                }

                s_genericLinkLayers = list.ToArray();
            }
            return s_genericLinkLayers;
        }

        /// <summary>
        /// Compares the name case-sensitively with each descriptor's Variant.
        /// </summary>
        public static bool IsGeneralLinkLayer(string name) {
            return LoadOptions().Any(option => option.GetVariant().Equals(name));
        }

        /// <summary>
        /// Computed once per process, so files installed later are not reflected. I8255X and
        /// IntelGbe are not in this candidate list. The strings returned are GetName results of the
        /// layers that pass IsSupported, in the order they were added.
        /// </summary>
        public static string[] GetSupportedLinkLayers() {
            if(s_supportedLinkLayers == null) {
                List<EcLinkLayer> ll = new List<EcLinkLayer>();
                ll.Add(new EcLinkLayerNdis());
                ll.Add(new EcLinkLayerWinPcap());
                ll.Add(new EcLinkLayerSockRaw());

                foreach(LinkLayerDescriptor llOption in LoadOptions()) {
                    EcLinkLayerGeneral llGeneral = new EcLinkLayerGeneral();
                    llGeneral.Name = llOption.GetVariant();
                    ll.Add(llGeneral);
                }

                s_supportedLinkLayers = ll.Where((llItem) => llItem.IsSupported()).Select((llItem) => llItem.GetName()).ToArray();
            }
            return s_supportedLinkLayers;
        }

        /// <summary>
        /// Protected, so only subclasses create instances.
        /// </summary>
        protected EcLinkLayer() { }
        #endregion

        #region ABSTRACTS+INTERNALS
        public abstract string GetName();
        public abstract bool IsSupported();
        internal abstract DN_EC_T_LINK_PARMS CreateLinkParms();
        #endregion

        #region ATTRIBUTES
        /// <summary>
        /// Names of the supported layers; null until GetSupportedLinkLayers first runs.
        /// </summary>
        static string[] s_supportedLinkLayers;
        /// <summary>
        /// Descriptors from the embedded XML; null until LoadOptions caches them.
        /// </summary>
        static LinkLayerDescriptor[] s_genericLinkLayers;
        #endregion
    }
}
