using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

using EcEniEngine;
using EcEniEngine.Xml.Esi;
using EcEniEngine.Xsd.Generated;

using EcResources.Logger;

using Localization;

namespace EniImport
{
    internal partial class EsiXsdConverter
    {
            private EtherCATInfo etherCatInfo;

            /// <summary>
            /// Loads the ESI file content of a specific device from a stream.
            /// </summary>
            /// <param name="device">The ESI device.</param>
            /// <param name="stream">The stream.</param>
            /// <param name="loadAuxiliary">True to load and merge the auxiliary ESI sources, False otherwise.</param>
            /// <returns>The selected ESI slave.</returns>
            public EcEsiConfigSlave LoadSlaveFromStream(EcEsiConfigDevice device, Stream stream, bool loadAuxiliary)
            {
                // The InternalError checks return true when the argument is rejected. Every guard
                // in this class therefore exits on a true result.
                if (InternalError.AssertArgument(device != null, Messages.InvalidEsiDevice()))
                {
                    return null;
                }

                if (InternalError.AssertStreamArgument(stream, false, Messages.InvalidEsiStream()))
                {
                    return null;
                }

                try
                {
                    // The whole source is copied into memory first, so the caller's stream may be
                    // non-seekable and is read to its end. LoadBytes then works on a buffer it can
                    // inspect for gzip data.
                    MemoryStream memoryStream = new MemoryStream();
                    EcXmlUtility.CopyStream(stream, memoryStream);
                    // The caller's stream is not closed here. Ownership stays with the caller.
                    return this.LoadSlaveFromBytes(device, memoryStream.ToArray(), loadAuxiliary);
                }
                catch (Exception ex)
                {
                    LogManager.GlobalLogger.LogException(Messages.LoadEsiSlaveFailed(), ex);
                    return null;
                }
            }

            /// <summary>
            /// Loads the ESI file content of a specific device from a byte-array.
            /// </summary>
            /// <param name="device">The ESI device.</param>
            /// <param name="bytes">The byte-array.</param>
            /// <param name="loadAuxiliary">True to load and merge the auxiliary ESI sources, False otherwise.</param>
            /// <returns>The selected ESI slave.</returns>
            public EcEsiConfigSlave LoadSlaveFromBytes(EcEsiConfigDevice device, byte[] bytes, bool loadAuxiliary)
            {
                // Each load replaces the document held by this instance. A later save or serialize
                // works on whatever was loaded last.
                if (this.LoadBytes(bytes, loadAuxiliary))
                {
                    //The ESI file can contain more than one device with the same product code 
                    //and the revision number but different serial numbers
                    EcEsiConfigSlave[] slaves = this.BuildSlaves(device);

                    if (slaves != null && slaves.Length>0)
                    {
                        // Only the first matching slave is returned. Any further entries with the
                        // same product code and revision are dropped.
                        return slaves[0];
                    }
                }

                // A null result covers a failed load, no matching device, and an empty match list
                // alike.
                return null;
            }

            /// <summary>
            /// Loads the ESI file content from a file.
            /// </summary>
            /// <param name="path">The file path.</param>
            /// <param name="loadAuxiliary">True to load and merge the auxiliary ESI sources, False otherwise.</param>
            /// <returns>True if successful, False otherwise.</returns>
            public bool LoadFile(string path, bool loadAuxiliary)
            {
                if (InternalError.AssertPathArgument(path, Messages.InvalidEsiFilePath()))
                {
                    return false;
                }

                try
                {
                    return this.LoadBytes(File.ReadAllBytes(path), loadAuxiliary);
                }
                catch (Exception ex)
                {
                    LogManager.GlobalLogger.LogException(Messages.LoadEsiFileFailed(), ex);
                    return false;
                }
            }

            /// <summary>
            /// Loads the ESI file content from a byte-array.
            /// </summary>
            /// <param name="bytes">The byte-array that stores the ESI content.</param>
            /// <param name="loadAuxiliary">True to load and merge the auxiliary ESI sources, False otherwise.</param>
            /// <returns>True if successful, False otherwise.</returns>
            public bool LoadBytes(byte[] bytes, bool loadAuxiliary)
            {
                // A null or empty array is rejected before any stream is built.
                if (InternalError.AssertListArgument((System.Collections.IEnumerable)bytes, Messages.InvalidEsiContent()))
                {
                    return false;
                }

                try
                {
                    // The gzip check runs on a seekable in-memory stream over the given bytes, so
                    // both compressed and plain files take the same path.
                    Stream stream = new MemoryStream(bytes);

                    //If the stream is compressed convert it into a GZipStream object
                    Stream st = EcXmlUtility.IsStreamGzipCompressed(stream) ?
                        new GZipStream(stream, CompressionMode.Decompress) : stream;

                    if (loadAuxiliary)
                    {
                        EtherCatInfoReader reader = new EtherCatInfoReader();
                        // The field is assigned only after reading finishes. If the reader throws,
                        // the previously loaded document stays in place.
                        etherCatInfo = reader.ReadEtherCatInfo(st);
                    }
                    else
                    {
                        // The "as" cast yields null rather than throwing if the result is another
                        // type. A null document is caught later by the check in SerializeDocument.
                        etherCatInfo = EcEniTypeSerializer.Instance
                            .Deserialize(st, typeof(EtherCATInfo)) as EtherCATInfo;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    LogManager.GlobalLogger.LogException(Messages.LoadEsiFileFailed(), ex);
                    return false;
                }
            }

            /// <summary>
            /// Writes an up-to-date ESI file content to a specific path.
            /// </summary>
            /// <param name="eSlave">The ESI slave configuration.</param>
            /// <param name="path">The file path.</param>
            /// <param name="includeTimestamp">True to include the timestamp, False otherwise.</param>
            /// <param name="compress">True to compress the target file, False otherwise.</param>
            /// <returns>True if successful, False otherwise.</returns>
            public bool SaveSlaveToFile(EcEsiConfigSlave eSlave, string path, bool includeTimestamp, bool compress = true)
            {
                if (InternalError.AssertArgument(eSlave != null, Messages.InvalidEsiSlave()))
                {
                    return false;
                }

                if (InternalError.AssertPathArgument(path, Messages.InvalidEsiTargetPath()))
                {
                    return false;
                }

                try
                {
                    // File.Create truncates an existing file before anything is serialized. A
                    // failure further on leaves the target empty or partly written.
                    using (FileStream fs = File.Create(path))
                    {
                        return this.SaveSlaveToStream(eSlave, fs, includeTimestamp, compress);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GlobalLogger.LogException(Messages.SaveEsiSlaveFailed(), ex);
                    return false;
                }
            }

        /// <summary>
        /// Writes an up-to-date ESI file content to a stream.
        /// </summary>
        /// <param name="eSlave">The ESI slave configuration.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="includeTimestamp">True to include the timestamp, False otherwise.</param>
        /// <param name="compress">True to compress the target file, False otherwise.</param>
        /// <returns>True if successful, False otherwise.</returns>
            public bool SaveSlaveToStream(EcEsiConfigSlave eSlave, Stream stream, bool includeTimestamp, bool compress = true)
            {
                if (InternalError.AssertArgument(eSlave != null, Messages.InvalidEsiSlave()))
                {
                    return false;
                }

                // Note that the stream here MUST be still open for the GZipStream to be closed
                if (InternalError.AssertStreamArgument(stream, true, Messages.InvalidEsiTargetStream()))
                {
                    return false;
                }

                try
                {
                    // Disposing the GZipStream writes the gzip trailer into the target stream,
                    // which is why the target must still be open at that point. Without
                    // compression, the caller's stream itself is disposed by this using block.
                    using (Stream stm = compress ?
                        (Stream)new GZipStream(stream, CompressionMode.Compress) : stream)
                    {
                        // Serialization happens after the target is opened. On a null result
                        // nothing is copied, and the method reports failure.
                        byte[] bytes = this.SerializeSlave(eSlave, includeTimestamp);

                        if (bytes == null)
                        {
                            return false;
                        }

                        // A fresh MemoryStream starts at position zero, so the full serialized
                        // content is copied.
                        EcXmlUtility.CopyStream(new MemoryStream(bytes), stm);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GlobalLogger.LogException(Messages.SaveEsiSlaveFailed(), ex);
                }
                return false;
            }

            /// <summary>
            /// Gets an up-to-date ESI file content to a byte-array.
            /// </summary>
            /// <param name="eSlave">The ESI slave configuration.</param>
            /// <param name="includeTimestamp">True to include the timestamp, False otherwise.</param>
            /// <returns>The ESI file content.</returns>
            public byte[] SerializeSlave(EcEsiConfigSlave eSlave, bool includeTimestamp)
            {
                //Add the revised EtherCAT slave configuration to the ESI content
                this.ConvertSlaves(new EcEsiConfigSlave[] { eSlave }, includeTimestamp);
                // SerializeDocument rejects includeTimestamp = true. Passing true here returns
                // null, but only after the loaded document has already been modified.
                return this.SerializeDocument(includeTimestamp);
            }

            /// <summary>
            /// Translate a network interface configuration into an up-to-date ESI file.
            /// </summary>
            /// <param name="path">The file path.</param>
            /// <param name="includeTimestamp">True to include the timestamp, False otherwise.</param>
            /// <param name="compress">True to compress the target file, False otherwise.</param>
            /// <returns>True if successful, False otherwise.</returns>
            public bool SaveFile(string path, bool includeTimestamp, bool compress)
            {
                if (InternalError.AssertPathArgument(path, Messages.InvalidEsiExportPath()))
                {
                    return false;
                }

                try
                {
                    // The FileStream is owned by the GZipStream in the compressed case. Disposing
                    // the outer stream also closes the file and flushes the gzip trailer.
                    using (Stream stm = !compress ? (Stream)File.Create(path) :
                        new GZipStream(File.Create(path), CompressionMode.Compress))
                    {
                        // The file is created before the document check. If nothing is loaded, the
                        // method returns false and leaves an empty file, or an empty gzip wrapper,
                        // at the path.
                        byte[] bytes = this.SerializeDocument(includeTimestamp);

                        if (bytes == null)
                        {
                            return false;
                        }


                        EcXmlUtility.CopyStream(new MemoryStream(bytes), stm);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GlobalLogger.LogException(Messages.ExportEsiFailed(), ex);
                    return false;
                }
            }


            /// <summary>
            /// Translate a network interface configuration into an up-to-date ESI file.
            /// </summary>
            /// <param name="includeTimestamp">True to include the timestamp, False otherwise.</param>
            /// <returns>The ESI file content.</returns>
            public byte[] SerializeDocument(bool includeTimestamp)
            {
                // Requires a successful LoadFile, LoadBytes or LoadSlave call beforehand.
                if (InternalError.AssertArgument(etherCatInfo != null, Messages.EsiNotLoaded()))
                {
                    return null;
                }

                //The function doesn't support inclusion of the timestamp because the 
                //process of writing and fetching memory from the ESI configuration object 
                //can be out of synchronization and therefore the timestamp may not be 
                //immediately detectable.
                if (InternalError.AssertArgument(!includeTimestamp, Messages.EsiTimestampNotSupported()))
                {
                    // A true includeTimestamp always yields null, so any caller passing true gets
                    // a failure from every save path.
                    return null;
                }

                try
                {
                    MemoryStream memoryStream = new MemoryStream();
                    EcEniTypeSerializer.Instance.Serialize(memoryStream, etherCatInfo, false);
                    // ToArray copies only the written length, not the stream's internal buffer
                    // capacity.
                    return memoryStream.ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.GlobalLogger.LogException(Messages.ExportEsiFailed(), ex);
                    return null;
                }
            }

        }
    }
