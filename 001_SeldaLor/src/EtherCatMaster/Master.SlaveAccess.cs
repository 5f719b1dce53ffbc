/*
 * Wraps the bus service for per-slave work and turns its raw notifications into application
 * events. The access methods share one shape: check that the service exists, clear the error
 * state, make one service call, and on a nonzero result pass it to ReportError and return false.
 * File transfers either run in one call or start an asynchronous transfer with a handle.
 * Asynchronous transfers are tracked as PendingRequest entries in pendingRequests, guarded by
 * pendingRequestsLock. OnNotify moves those entries from Init through PreOp to Op (or SafeOp when
 * the progress bar refuses an update) while the caller polls for Op. OnNotify then queues each
 * notification, and ProcessNotification later logs it through TranslateNotification, updates
 * statistics, may save a capture snapshot, and acts on the codes it handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EtherCatMaster {
	internal partial class Master: IDisposable, EniImport.IDeviceMonitor {
		/// <summary>
		/// function to read eeprom from slave
		/// </summary>
		/// <param name="stationAddress">stationAddress</param>
		/// <param name="index">index from which is read</param>
		/// <param name="count">size to read</param>
		/// <param name="readBuf">read buffer</param>
		/// <param name="timeout">timeout</param>
		/// <returns>success</returns>
		public bool UploadSdoBuffer(uint stationAddress, ushort index, uint count, out byte[] readBuf, uint timeout) {
			// An out parameter must be assigned on every path, so it is set to null first; each
			// early false return leaves the caller with null.
			readBuf = null;
			if (BusService == null) {
				return false;
			}
			// The error state is cleared before the service call. A nonzero result then goes to
			// ReportError with no extra text, and the method returns false.
			ResetErrorState();
			var buffer = new byte[count];
			uint readBytes;
			// The station address and the requested length are both truncated to 16 bits. A count
			// of 70000 allocates 70000 bytes but asks for only 4464 (70000 − 65536).
			var result = BusService.ReadSlaveData(true, (ushort)stationAddress, index, buffer, (uint)(ushort)count, out readBytes, timeout);
			if (result != 0) { ReportError(result, null); return false; }
			// The result is trimmed to what the slave actually returned. With count 64 and
			// readBytes 10, the caller gets a 10-byte array.
			readBuf = new byte[readBytes];
			System.Array.Copy(buffer, 0, readBuf, 0, readBytes);
			return true;
		}
		/// <summary>
		/// function to write eeprom to slave
		/// </summary>
		/// <param name="stationAddress">stationAddress</param>
		/// <param name="wordAddress">wordAddress</param>
		/// <param name="writeBuf">writeBuf</param>
		/// <returns>success</returns>
		public bool WriteSdo(uint stationAddress, ushort wordAddress, byte[] writeBuf) {
			// Uses the timeout that GetMailboxTimeout derives from the default master-unit EEPROM
			// setting, so callers don't pass one.
			return WriteSdoWithTimeout(stationAddress, wordAddress, writeBuf, GetMailboxTimeout(SeldaLor.EcDefaultSettings.MasterUnitEepromTimeout));
		}
		/// <summary>
		/// function to write eeprom to slave
		/// </summary>
		/// <param name="stationAddress">stationAddress</param>
		/// <param name="wordAddress">wordAddress</param>
		/// <param name="writeBuf">writeBuf</param>
		/// <param name="timeout">timeout</param>
		/// <returns>success</returns>
		public bool WriteSdoWithTimeout(uint stationAddress, ushort wordAddress, byte[] writeBuf, uint timeout) {
			if (BusService == null) {
				return false;
			}
			ResetErrorState();
			// The buffer length is passed as a 16-bit value, so a 70000-byte buffer is announced
			// as 4464 bytes. A null writeBuf throws here after the error state has already been
			// reset.
			var result = BusService.WriteSlaveDataAsync(true, (ushort)stationAddress, wordAddress, writeBuf, (uint)(ushort)writeBuf.Length, timeout);
			if (result == 0) { return true; }
			ReportError(result, null); return false;
		}
		/// <summary>
		/// get SII vendor id + product code of a present slave
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <param name="vendorId">SII vendor id</param>
		/// <param name="productCode">SII product code</param>
		/// <param name="revisionNo">SII revision number</param>
		/// <returns>success</returns>
		public bool ReadDeviceIdentity(uint stationAddress, out uint vendorId, out uint productCode, out uint revisionNo) {
			// All three outputs are zeroed first, so a false return always comes with zero
			// identity values.
			vendorId = 0;
			productCode = 0;
			revisionNo = 0;
			if (BusService == null) {
				return false;
			}
			// The dictionary request gets the station address and this master. A null result means
			// failure, while an object of another type would throw InvalidCastException at the
			// cast.
			var identity = (SeldaLor.Od0X3000) objectDictionary.HandleRequest(Master.ObjectDictionary.DictionaryKey.WriteErrorCount, new Object[]{stationAddress,this});
			if (identity == null) { return false; }
			vendorId = identity.VendorId;
			productCode = identity.ProductCode;
			revisionNo = identity.RevisionNo;
			return true;
		}
		/// <summary>
		/// Makes the same dictionary request as ReadDeviceIdentity but returns the whole object, or
		/// null when there is no bus service.
		/// </summary>
		public SeldaLor.Od0X3000 GetDeviceObject(uint stationAddress) {
			if (BusService == null) {
				return null;
			}
			return (SeldaLor.Od0X3000) objectDictionary.HandleRequest(Master.ObjectDictionary.DictionaryKey.WriteErrorCount, new Object[]{stationAddress,this});
		}
		/// <summary>
		/// Unlike the identity methods, this passes only the station address and does not check
		/// BusService. Success means the dictionary returned a non-null SlaveErr.
		/// </summary>
		public bool GetSlaveError(uint stationAddress, out SeldaLor.SlaveErr slaveErr) {
			slaveErr = (SeldaLor.SlaveErr) objectDictionary.HandleRequest(Master.ObjectDictionary.DictionaryKey.ReadTimeout, new Object[]{stationAddress});
			return slaveErr != null;
		}
		/// <summary>
		/// fetch slave statistics descriptor
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <param name="stat">statistics</param>
		/// <returns>success</returns>
		public EcWrapperDotNet.ECError GetSlaveStatistics(uint stationAddress, out EcWrapperDotNet.DN_EC_T_SLVSTATISTICS_DESC stat) {
			// Returns the service's error code unchanged, without ResetErrorState or ReportError.
			// A null BusService throws here instead of failing softly.
			return BusService.GetSlaveStatistics(stationAddress, out stat);
		}
		/// <summary>
		/// fetch slave information
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <param name="slvInfo">slave information descriptor</param>
		/// <returns>success</returns>
		public EcWrapperDotNet.ECError GetSlaveDiagnostics(uint stationAddress, out EniImport.EcSlaveInfoDesc slvInfo) {
			return BusService.GetSlaveExtendedInfo(stationAddress, out slvInfo);
		}
		/// <summary>
		/// return master initialisation command timeout
		/// </summary>
		/// <returns>master initialisation command timeout</returns>
		public int GetSlaveCount() {
			// The dictionary result is unboxed to int, so a null or non-int result throws rather
			// than giving zero.
			return (int)objectDictionary.HandleRequest(Master.ObjectDictionary.DictionaryKey.WriteBuffer, new Object[0]);
		}
		/// <summary>
		/// Encodes text with the given code page (1252 by default) and decodes the bytes through
		/// DecodeBytes. With isUnicode true, those code-page bytes are treated as UTF-16 input.
		/// </summary>
		public String ConvertStringEncoding( String text, bool isUnicode, int codePage = 1252) {
			var encoding = System.Text.Encoding.GetEncoding(codePage);
			return DecodeBytes(encoding.GetBytes(text), isUnicode);
		}
		/// <summary>
		/// convert a buffer to a string
		/// </summary>
		/// <param name="binBuf">a buffer to convert</param>
		/// <param name="isUnicode">indicates if buffer is unicode or ascii</param>
		/// <returns>the message as string</returns>
		public string DecodeBytes(byte[] binBuf, bool isUnicode) {
			// UTF-16 little-endian input is converted to UTF-8 before the service decodes it.
			// Non-Unicode buffers go to DecodeText unchanged, always from offset 0 over the full
			// length.
			if (isUnicode) {
				var source = System.Text.Encoding.Unicode;
				var target =  System.Text.Encoding.UTF8;
				binBuf = System.Text.Encoding.Convert(source, target, binBuf);
			}
			return BusService.DecodeText(binBuf, 0, binBuf.Length);
		}
		public bool MatchMasterName(string text, bool strict) {
			// Compares a string read from the dictionary with text using
			// MasterSnapshot.IsVersionOlder. The strict flag is passed through, and the result is
			// returned unchanged.
			return Master.MasterSnapshot.IsVersionOlder((string) objectDictionary.HandleRequest(Master.ObjectDictionary.DictionaryKey.WriteLinkState, new Object[0]), text, strict);
		}
		public bool GetMasterInfo(out SeldaLor.MasterInfo masterInfo) {
			masterInfo = (SeldaLor.MasterInfo) objectDictionary.HandleRequest(Master.ObjectDictionary.DictionaryKey.ReadBuffer, new Object[0]);
			return masterInfo != null;
		}
		public bool EnableSyncMode() {
			ResetErrorState();
			// When the strict match holds, the method reports a fixed error formatted with the
			// same message text and returns false without writing anything.
			if (MatchMasterName(Localization.Messages.zp(), true)) {
				ReportError(unchecked((EcWrapperDotNet.ECError)(-1743716351)), string.Format(Localization.Messages.zQ(), (Object)Localization.Messages.zp()));
				return false;
			}
			// BitConverter uses machine byte order, so the value 1 becomes the two bytes {1, 0} on
			// a little-endian host.
			var value = BitConverter.GetBytes((ushort)1);
			// The arguments 0, 0x2200, 7 and false go to WriteMailbox along with the two bytes. A
			// failure there is passed on as false with no extra report here.
			if (!WriteMailbox(0, 0x2200, 7, false, value)) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// get master statistics
		/// </summary>
		/// <param name="frameDroppedCount">frame drops due to late arrival</param>
		/// <param name="frameLostCount">lost frames</param>
		/// <returns>sucess</returns>
		public bool ReadBusCounters(out uint frameDroppedCount, out uint frameLostCount) {
			ResetErrorState();
			// When the strict match holds, both counters are zeroed and false is returned without
			// reporting an error.
			if (MatchMasterName(Localization.Messages.Bi(), true)) {
				frameDroppedCount = 0;
				frameLostCount = 0;
				return false;
			}
			// The service fills both counters directly through the out parameters, even when it
			// returns an error code.
			var result = BusService.GetTimestamps(out frameDroppedCount, out frameLostCount);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// compressed variant of <c>AdsReadEx(...)</c> for variables with a size below 10 bytes
		/// </summary>
		/// <param name="id">symbolic address of this variable</param>
		/// <param name="path">path which defines this variable</param>
		/// <param name="size">length of variable</param>
		/// <param name="password">password</param>
		/// <param name="timeout">timeout [in msec]</param>
		/// <param name="buf">buffer</param>
		/// <returns>true if success</returns>
		public bool ReadFileFromSlave(uint id, string path, uint size, uint password, uint timeout, out byte[] buf) {
			ResetErrorState();
			buf = null;
			// A zero size is refused before anything is allocated. The error state has already
			// been reset by then.
			if (BusService == null || size == 0) {
				return false;
			}
			uint readBytes;
			var buffer = new byte[size];
			// The id is mapped through objectDictionary.GetValue before use. The path length is
			// its character count from string.Length, not an encoded byte count.
			var result = BusService.ExchangeNamedData(objectDictionary.GetValue(id), path, (uint)path.Length, buffer, size, out readBytes, password, timeout);
			if (result != 0) { ReportError(result, null); return false; }
			// As in UploadSdoBuffer, the output holds only the readBytes bytes actually received.
			buf = new byte[readBytes];
			System.Array.Copy(buffer, 0, buf, 0, readBytes);
			return true;
		}
		/// <summary>
		/// compressed variant of <c>AdsReadWriteEx(...)</c> for variables with a size below 10 bytes
		/// </summary>
		/// <param name="id">symbolic address of this variable</param>
		/// <param name="path">path which defines this variable</param>
		/// <param name="buf">buffer</param>
		/// <param name="password">password</param>
		/// <param name="timeout">timeout [in msec]</param>
		/// <returns>true if success</returns>
		public bool WriteFileToSlave(uint id, string path, byte[] buf, uint password, uint timeout) {
			ResetErrorState();
			if (BusService == null) {
				return false;
			}
			// buf.Length is read before the call, so a null buf throws NullReferenceException. A
			// null path throws the same way.
			var result = BusService.WriteNamedData(objectDictionary.GetValue(id), path, (uint)path.Length, buf, (uint)buf.Length, password, timeout);
			if (result == 0) { return true; }
			ReportError(result, null); return false;
		}
		/// <summary>
		/// read equal or more than 10 bytes from ADS task/PLC-IO
		/// </summary>
		/// <param name="id">symbolic address of this variable</param>
		/// <param name="fileName">file the read data is written to</param>
		/// <param name="path">path which defines this variable</param>
		/// <param name="size">length of variable</param>
		/// <param name="password">password</param>
		/// <param name="timeout">timeout [in msec]</param>
		/// <returns>true if success</returns>
		public bool SaveFileFromSlave(ushort id, string fileName, string path, uint size, uint password, uint timeout) {
			if (BusService == null) {
				return false;
			}
			uint readBytes;
			var buffer = new byte[size];

			// The error state is reset only after the service check and the buffer allocation, so
			// those two steps don't touch it.
			ResetErrorState();
			var slaveId = objectDictionary.GetValue(id);
			var result = BusService.ExchangeNamedData(slaveId, path, (uint)path.Length, buffer, size, out readBytes, password, timeout);
			if (result != 0) { ReportError(result, null); return false; }

			try {
				// Any existing file is removed first. The exception handler below also covers
				// errors from this deletion, not just from writing.
				if (File.Exists(fileName)) {
					File.Delete(fileName);
				}
				// Math.Min keeps the copy inside the buffer. With size 100 and readBytes 120, only
				// 100 bytes are written; with readBytes 40, 40 bytes are written.
				var data = new byte[Math.Min(buffer.Length, (int)readBytes)];
				System.Array.Copy(buffer, data, data.Length);
				File.WriteAllBytes(fileName, data);
			} catch (Exception) {
    			// Every file exception, whatever its type, is reported as the same fixed error
    			// code.
    			ReportError(unchecked((EcWrapperDotNet.ECError)(-1743716340)), null);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads named data asynchronously through a transfer handle. Progress comes from OnNotify,
        /// and this method waits by polling the state of its single pending request.
        /// </summary>
        public bool SaveFileWithProgress(ushort id, string fileName, string path, uint size, uint password, uint timeout) {
			if (BusService == null) {
				return false;
			}
			uint readBytes = 0;
			var buffer = new byte[size];

			ResetErrorState();
			var slaveId = objectDictionary.GetValue(id);
            // The progress bar is disposed when the using block ends, including on the early
            // return when GetHandle fails.
            using (var progress = EcEniEngine.EcProgressBar.Create(100)) {
				System.IntPtr transferBuffer;
				// Gets a transfer handle sized to the receive buffer. Every later step of the
				// transfer refers to this handle.
				var result = BusService.GetHandle((uint)buffer.Length, out transferBuffer);
				if (result != 0) {
					ReportError(result, null);
					return false;
				}
				// show progress bar
	            progressBar = progress;
    	        // Replaces the shared list with a new one holding only this request, so
    	        // pendingRequests[0] below is always this transfer. DataSize holds id, which
    	        // OnNotify compares with the station address in the FoE data.
    	        pendingRequests = new List<Master.PendingRequest>();

        	    var request = new Master.PendingRequest();
	            request.Handle = transferBuffer;
				request.Source = Master.ProcessImageSource.Init;
				request.DataSize = id;
				pendingRequests.Add(request);

				// Starts the transfer. Only on success does the loop poll every 300 ms until
				// OnNotify sets the request to Op, which happens when a matching mailbox
				// notification is no longer pending.
				result = BusService.SetNamedValue(transferBuffer, slaveId, path, (uint)path.Length, password, timeout);
				if (result == 0) {
					// wait till its ready
					while (pendingRequests[0].Source != Master.ProcessImageSource.Op) {
						System.Threading.Thread.Sleep(300);
					}
					// Copies the received data from the transfer handle into buffer and sets
					// readBytes. When the start failed, readBytes stays 0.
					result = BusService.ReceiveFrame(transferBuffer, buffer, (uint)buffer.Length, out readBytes);
				}
				// hide progress bar
	            progressBar = null;
    	        pendingRequests[0].Source = Master.ProcessImageSource.Op;
				BusService.Unregister(pendingRequests[0].Handle);
	            // result here comes from SetNamedValue or, if that succeeded, from ReceiveFrame.
	            if (result != 0) { ReportError(result, null); return false; }
			}

			try {
				if (File.Exists(fileName)) {
					File.Delete(fileName);
				}
				var data = new byte[Math.Min(buffer.Length, (int)readBytes)];
				System.Array.Copy(buffer, data, data.Length);
				File.WriteAllBytes(fileName, data);
			} catch (Exception) {
				ReportError(unchecked((EcWrapperDotNet.ECError)(-1743716340)), null);
				return false;
			}
			return true;
		}
		/// <summary>
		/// write data from PC to ADS task/PLC-IO
		/// </summary>
		/// <param name="id">symbolic address of this variable</param>
		/// <param name="fileName">file whose content is written</param>
		/// <param name="path">path which defines this variable</param>
		/// <param name="password">password</param>
		/// <param name="timeout">timeout [in msec]</param>
		/// <returns>true if success</returns>
		public bool FlashFileToSlave(ushort id, string fileName, string path, uint password, uint timeout) {
			// Reads the whole file into memory and sends it in one synchronous WriteNamedData call
			// to the slave that GetValue maps from id.
			if (BusService == null) {
				return false;
			}
			ResetErrorState();
			var slaveId = objectDictionary.GetValue(id);
            byte[] data;
            try {
                data = File.ReadAllBytes(fileName);
			} catch (Exception) {
                ReportError(unchecked((EcWrapperDotNet.ECError)(-1743716340)), null);
                return false;
            }
			var result = BusService.WriteNamedData(slaveId, path, (uint)path.Length, data, (uint)data.Length, password, timeout);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// Sends one file to several slaves at once. Each slave gets its own handle filled with the
		/// data and its own pending request, and then the method waits for all of them in list
		/// order.
		/// </summary>
		public bool FlashFilesToSlaves(System.Collections.Generic.List<uint> ids, string fileName, string path, uint password, uint timeout) {
			if (BusService == null) {
				return false;
			}
			ResetErrorState();
			byte[] data;
            try {
                data = File.ReadAllBytes(fileName);
			} catch (Exception) {
                ReportError(unchecked((EcWrapperDotNet.ECError)(-1743716340)), null);
                return false;
            }

			// result holds the outcome of the last slave; failed records an error on any slave,
			// so the method then returns false.
			var result = (EcWrapperDotNet.ECError)0;
			var failed = false;
			using (var progress = EcEniEngine.EcProgressBar.Create(100)) {
				progressBar = progress;
				pendingRequests = new System.Collections.Generic.List<Master.PendingRequest>();

				// initialize actions for all slaves
				foreach (var id in ids) {
					// Each id goes through GetValue for the service call, but the unmapped id is
					// stored in DataSize for OnNotify to match against.
					var slaveId = objectDictionary.GetValue(id);
					System.IntPtr transferBuffer;
					// If a handle cannot be obtained, the method returns false at once and skips
					// the wait loop for transfers already started.
					result = BusService.GetHandle((uint)data.Length, out transferBuffer);
					if (result != 0) {
						ReportError(result, null);
						return false;
					}
					// Copies the file data into the handle. If this fails, no request is recorded,
					// and the nonzero result sets failed below.
					result = BusService.SendFrame(transferBuffer, data, (uint)data.Length);
					if (result == 0) {
						var request = new Master.PendingRequest();
						request.Handle = transferBuffer;
						request.Source = Master.ProcessImageSource.Init;
						request.DataSize = id;
						request.Error = 0;
						// The request is added under the lock that OnNotify takes for its
						// snapshot, and before the transfer starts, so an early notification can
						// already find it.
						lock (pendingRequestsLock) {
							pendingRequests.Add(request);
						}
						// A start failure is kept in request.Error. The wait loop then reports
						// that error instead of polling for a state that will never come.
						result = BusService.SetNamedValueAsync(transferBuffer, slaveId, path, (uint)path.Length, password, timeout);
						if (result != 0) {
							request.Error = result;
						}
					}
					if (result != 0) {
						failed = true;
					}
				}

				// wait till finish
				foreach (var pending in pendingRequests) {
					if (pending.Error == 0) {
						while (pending.Source != Master.ProcessImageSource.Op) {
							System.Threading.Thread.Sleep(300);
						}
					} else {
						ReportError(pending.Error, null);
					}
					pending.Source = Master.ProcessImageSource.Op;
					BusService.Unregister(pending.Handle);
				}
	            progressBar = null;

			}
			if (result != 0 || failed) { return false; }
			return true;
		}
        /// <summary>
        /// Reads the object at 0x9000 + index and copies its fields into CyclicTimingInfo members
        /// under different names. For example, index 3 reads 0x9003, and the vendor ID lands in
        /// CurrTicks and the station address in BinCount.
        /// </summary>
        private Master.CyclicTimingInfo ReadSlaveIdentity(int index) {
			// convert index to address (Motorola)
			var address = (ushort)(0x9000 + index);

			// The as-cast yields null for a missing object or one of another type, and both cases
			// return null.
			var obj = ReadMasterObject(address) as EcWrapperDotNet.DN_EC_T_OBJ9XXX;
            if (obj == null) { return null; }

			var info = new Master.CyclicTimingInfo();
			info.CurrTicks = obj.dwVendorID;
			info.MinTicks = obj.dwProductCode;
			info.MaxTicks = obj.dwRevision;
			info.AvgTicks = obj.dwSerial;
			info.Version = obj.wDLStatus;
			info.BinCount = obj.wFixedStationAddr;
			return info;
		}
		/// <summary>
		/// convert a object description entry
		/// </summary>
		/// <param name="index">index of described object in 0x8000 area</param>
		/// <returns>configured output structure</returns>
		private Master.ExtendedTimingInfo ReadSlaveIdentityExtended(int index) {
			// convert index to address (Motorola)
			var address = (ushort)(0x8000+index);

			// Reads the object at 0x8000 + index, so index 2 reads 0x8002. Indexes above 0x7FFF
			// wrap in the 16-bit cast; 0x8000 gives address 0.
			var obj = ReadMasterObject(address) as EcWrapperDotNet.DN_EC_T_OBJ8XXX;
			if (obj == null) { return null; }

			// Uses the same field mapping as ReadSlaveIdentity, except that the name goes into
			// Label and there is no DL status.
			var info = new Master.ExtendedTimingInfo();
			info.CurrTicks = obj.dwVendorID;
			info.MinTicks = obj.dwProductCode;
			info.MaxTicks = obj.dwRevision;
			info.AvgTicks = obj.dwSerial;
			info.Label = obj.szName;
			info.BinCount = obj.wFixedStationAddr;
			return info;
		}
		/// <summary>
		/// sets a slave to offline
		/// </summary>
		/// <param name="stationAddress">stationAddress</param>
		/// <param name="offline">is Offline</param>
		/// <returns>success</returns>
		public bool SetSlaveEnabled(uint stationAddress, bool offline) {
			// This wrapper and the ones after it make one service call each, without a BusService
			// check or ResetErrorState. A nonzero result is still reported through ReportError.
			// The offline flag is passed straight to SetSlaveFlag.
			var result = BusService.SetSlaveFlag((ushort)stationAddress, offline);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// read CoE dictionary list from given slave
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <returns>success</returns>
		public bool ResetSlave(uint stationAddress) {
			// Passes the value byte 0 to SetSlaveByte for the truncated station address.
			var result = BusService.SetSlaveByte((ushort)stationAddress, (byte)0);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// reads a OD-entry from given slaave
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <param name="objIndex">objec index</param>
		/// <param name="objSubIndex">object sub index</param>
		/// <returns>success</returns>
		public bool WriteSlaveRegister(ushort stationAddress, byte objIndex, ushort objSubIndex) {
			// The fixed last argument 0 goes to SetSlaveRegister after both caller values.
			var result = BusService.SetSlaveRegister(stationAddress, objIndex, objSubIndex, (byte)0);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// reads a OD-entry from given slave
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <param name="objIndex">objec index</param>
		/// <returns></returns>
		public bool WriteSlaveRegisterByte(ushort stationAddress, byte objIndex) {
			// Always passes false as the flag for the given index.
			var result = BusService.SetSlaveBitFlag(stationAddress, objIndex, false);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		///  reads a OD-entry from given slaave
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <param name="objIndex">objec index</param>
		/// <param name="bufferSize">buffer size</param>
		/// <returns></returns>
		public bool WriteSlaveRegisterValue(ushort stationAddress, byte objIndex, uint bufferSize) {
			// Passes false and two zeros alongside the buffer size. Only bufferSize and the index
			// come from the caller.
			var result = BusService.ConfigureSlaveAccess(stationAddress, objIndex, false , bufferSize, 0, 0);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// sync dc clock with master
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <returns>success</returns>
		public bool ReleaseSlave(ushort stationAddress) {
			// A single ResetSlave call on the service, with the usual error reporting.
			var result = BusService.ResetSlave(stationAddress);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// reads a OD-entry from given slave
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <param name="objIndex">objec index</param>
		/// <param name="objSubIndex">obbject sub index</param>
		/// <param name="timeout">timeout</param>
		/// <returns>success</returns>
		public bool WriteSlaveBitField(ushort stationAddress, byte objIndex, bool objSubIndex, uint timeout) {
			// The boolean objSubIndex goes to the service as a flag, together with the timeout.
			var result = BusService.SetSlaveTimeoutFlag(stationAddress, objIndex, objSubIndex, timeout);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// reads a OD-entry from given slave
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <param name="objIndex">object index</param>
		/// <param name="bufferSize">buffer size</param>
		/// <param name="timeout">timeout</param>
		/// <returns></returns>
		public bool WriteSlaveRegisterRange(ushort stationAddress, byte objIndex, uint bufferSize, uint timeout) {
			// A trailing 0 follows the caller's size and timeout.
			var result = BusService.SetSlaveCounters(stationAddress, objIndex, bufferSize, timeout, 0);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// enable frame logging for given slave
		/// </summary>
		/// <param name="stationAddress">slave station address</param>
		/// <returns>success</returns>
		public bool ClearSlaveFault(ushort stationAddress) {
			// Clears the slave's errors through the service, and a failure is reported like the
			// other wrappers.
			var result = BusService.ClearSlaveErrors(stationAddress);
			if (result != 0) { ReportError(result, null); return false; }
			return true;
		}
		/// <summary>
		/// Guards pendingRequests between FlashFilesToSlaves adding entries and OnNotify copying
		/// the list from the notification path.
		/// </summary>
		private readonly object pendingRequestsLock = new object();
		#region notification handling
		/// <summary>
		/// Turns one raw notification into at most one typed core notification. Several codes are
		/// compared as plain numbers, and afterwards every attached message is sent as a debug
		/// entry.
		/// </summary>
		void TranslateNotification(EcWrapperDotNet.DN_NotifyCode code, object data, string[] messages) {
			if (code == EcWrapperDotNet.DN_NotifyCode.State)
			{
				// Both the old and new states are mapped through DataTypeMapper before being
				// raised.
				var stateChange = (EcWrapperDotNet.DN_EC_T_STATECHANGE)data;
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfMasterStateChanged, new Object[] { Master.DataTypeMapper.ToEtherCatState(stateChange.oldState), Master.DataTypeMapper.ToEtherCatState(stateChange.newState) });
			}
			else if (code == EcWrapperDotNet.DN_NotifyCode.ScanBusStatus)
			{
				var scanStatus = (EcWrapperDotNet.DN_EC_T_SB_STATUS_NTFY_DESC)data;
				// Only a successful scan raises an event, carrying the slave count. A scan with a
				// nonzero result code raises nothing here.
				if (scanStatus.dwResultCode == 0)
				{
					GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfScannedBus, new Object[] { scanStatus.dwSlaveCount });
				}
			}
			else if ((int)code == 65576/*DN_NotifyCode.FrameErrorAfterSlave*/)
			{
				var frameLoss = (EcWrapperDotNet.DN_EC_T_FRAMELOSS_AFTER_SLAVE_NTFY_DESC)data;
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EErrFrameLoss, new Object[] { frameLoss.SlaveProp.wStationAddress, frameLoss.wPort });
			}
			else if ((int)code == 65568/*DN_NotifyCode.SlaveStateMismatch*/)
			{
				var unexpected = (EcWrapperDotNet.DN_EC_T_SLAVE_UNEXPECTED_STATE_DESC)data;
				var currentState = Master.DataTypeMapper.ToEtherCatState(unexpected.curState);
				var expectedState = Master.DataTypeMapper.ToEtherCatState(unexpected.expState);
				// The slave name is re-encoded through ConvertStringEncoding with the default code
				// page 1252 and isUnicode false.
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EWrnSlaveHasUnexpectedState, new Object[] { ConvertStringEncoding(unexpected.SlaveProp.achName, false), currentState, expectedState });
			}
			else if ((int)code == 65551/*DN_NotifyCode.MasterRedOperational*/)
			{
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EErrNotAllSlavesAreInOp, new Object[0]);
			}
			else if ((int)code == 65569/*DN_NotifyCode.SlaveStateMismatchCleared*/)
			{
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfAllSlavesAreInOp, new Object[0]);
			}
			else if (code == EcWrapperDotNet.DN_NotifyCode.MasterRedLineOk)
			{
				// The line-ok notification sets the link flag to true and the line-broken one
				// sets it to false.
				SetIsLinkConnected(true);
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfEthernetCableConnected, new Object[0]);
			}
			else if ((int)code == 65552/*DN_NotifyCode.MasterRedLineBroken*/)
			{
				SetIsLinkConnected(false);
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EErrEthernetCableNotConnected, new Object[0]);
			}
			else if (code == EcWrapperDotNet.DN_NotifyCode.VoltagePresenceChanged)
			{
				var presence = (EcWrapperDotNet.DN_EC_T_SLAVE_PRESENCE_NTFY_DESC)data;
				// bPresent equal to 1 selects the all-present event, and any other value selects
				// the slave-lost event. Both carry the station address.
				GetAppInstance().RaiseCoreNotification(presence.bPresent == 1 ? SeldaLor.SeldaLorCode.EInfAllSlavesArePresent : SeldaLor.SeldaLorCode.EErrAtLeastOneSlaveIsLost, new Object[]{presence.wStationAddress});
				if (presence.bPresent == 1)
				{
					// WORKAROUND BC9000 FPM Issue - no event if bus is removed between the couplers (last coupler stays connected)
					SetIsCaptureRunning(false);
				}
			}
			else if ((int)code == 262148/*DN_NotifyCode.TopologyChanged*/)
			{
				// data is unboxed as uint and reinterpreted as an int error code; boxed data of
				// any other type throws. Zero means the topology change succeeded.
				var error = (EcWrapperDotNet.ECError)(int)(uint)data;
				if (error == 0)
				{
					GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfChangedTopology, new Object[0]);
				}
				else
				{
					GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EErrChangingTopologyFailed, new Object[] { TranslateError(error), error });
				}
			}
			else if ((int)code == 196610/*DN_NotifyCode.SlaveIdentificationMismatch*/)
			{
				EcWrapperDotNet.DN_EC_T_SB_MISMATCH_DESC mismatch = (EcWrapperDotNet.DN_EC_T_SB_MISMATCH_DESC)data;
				// Logs a debug text comparing the previous addresses and port with the identity
				// found on the bus and the identity in the configuration.
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, new Object[] { System.String.Format(Localization.Messages.zq(), new Object[] { mismatch.wPrevFixedAddress, mismatch.wPrevAIncAddress, mismatch.wPrevPort, mismatch.dwBusVendorId, mismatch.dwBusProdCode, mismatch.dwBusRevisionNo, mismatch.dwCfgVendorId, mismatch.dwCfgProdCode, mismatch.dwCfgRevisionNo }) });            
			}
			else if ((int)code == 65578/*DN_NotifyCode.BadConnection*/)
			{
				EcWrapperDotNet.DN_EC_T_BAD_CONNECTION_NTFY_DESC badConnection = (EcWrapperDotNet.DN_EC_T_BAD_CONNECTION_NTFY_DESC)data;
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, new Object[] { System.String.Format(Localization.Messages.zR(), new Object[] {badConnection.SlavePropParent.achName, badConnection.SlavePropParent.wStationAddress, badConnection.wPortAtParent, badConnection.SlavePropChild.achName, badConnection.SlavePropChild.wStationAddress, badConnection.wPortAtChild }) });
			}

			// Messages are forwarded one by one after any code-specific event, including for codes
			// with no branch above.
			if (messages != null && messages.Length != 0)
			{
				foreach (var message in messages)
				{
					GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, new Object[] { message });
				}
			}
		}
		/// <summary>
		/// Opens only from state 0 with a ready scan. The scan's Comment goes in the second
		/// argument slot on Windows CE and the third elsewhere. Success sets 1. Failure sets -1,
		/// and no code in this file returns -1 to 0.
		/// </summary>
		void OpenMaster() {
			if (openState == 0 && GetCurrentScan().IsReady) {
				var result = (EcEniEngine.EcXmlUtility.GetOsPlatform() == EcEniEngine.EcXmlUtility.EOsPlatform.WindowsCE) ?
					BusService.SetNetworkAddress(true, null, GetCurrentScan().Comment) :
					BusService.SetNetworkAddress(true, GetCurrentScan().Comment, null);
				if (result == 0) {
					openState = 1;
					return;
				}
				GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, new Object[] { System.String.Format(Localization.Messages.zr(), (Object)BusService.DescribeError(result), result) });
				openState = -1;
			}
		}

		/// <summary>
		/// Resets the bus service only from state 1, so closing after a failed open or without an
		/// open does nothing.
		/// </summary>
		void CloseMaster() {
			if (openState == 1) {
				BusService.Reset();
				openState = 0;
			}
		}

		/// <summary>
		/// Runs first for each raw notification. It raises bad-connection details, advances
		/// file-transfer requests from FoE mailbox data, chooses the frame text, and queues the
		/// notification for ProcessNotification.
		/// </summary>
		public void OnNotify(EcWrapperDotNet.DN_NotifyType type, EcWrapperDotNet.DN_NotifyCode code, object data, string[] messages) {
			string frameText;
			if ((int)code == 65578/*DN_NotifyCode.BadConnection*/)
			{
				var badConnection = (EcWrapperDotNet.DN_EC_T_BAD_CONNECTION_NTFY_DESC)data;
				var info = new Master.BadConnectionInfo();
				// The fields are reused: the child's auto-increment address, station address and
				// name, then the parent's, then the ports, go into differently named
				// BadConnectionInfo members.
				info.ProcessImageOffset = badConnection.SlavePropChild.wAutoIncAddr;
				info.ProcessImageSize = badConnection.SlavePropChild.wStationAddress;
				info.ProductName = badConnection.SlavePropChild.achName;
				info.VendorId = badConnection.SlavePropParent.wAutoIncAddr;
				info.ProductCode = badConnection.SlavePropParent.wStationAddress;
				info.VendorName = badConnection.SlavePropParent.achName;
				info.MailboxCount = badConnection.wPortAtChild;
				info.RevisionNo = badConnection.wPortAtParent;
					
				RaiseInternalNotification(SeldaLor.NotificationCode.EBadConnection, (object)info, messages);
			}

			if ((int)code == 131072/*DN_NotifyCode.Mailbox*/)
			{
				var mailbox = data as EcWrapperDotNet.DN_EC_T_MBOXRCV;
				if (mailbox != null) {
					if (mailbox.eMbxTferType == EcWrapperDotNet.DN_EC_T_MBXTFER_TYPE.FOE_UPLOAD || mailbox.eMbxTferType == EcWrapperDotNet.DN_EC_T_MBXTFER_TYPE.FOE_DOWNLOAD) {
						var foeData = mailbox.MbxData as EcWrapperDotNet.DN_EC_T_MBX_DATA_FOE;
						if (foeData != null) {
							Master.PendingRequest[] requests;
							lock (pendingRequestsLock) {
								// The list is copied under the lock, so entries added by
								// FlashFilesToSlaves during the loop don't disturb the iteration.
								requests = pendingRequests.ToArray();
							}
							foreach (var request in requests) {
								// The first request whose DataSize equals the FoE station address
								// takes the update; the break stops any later match.
								if (foeData.wStationAddress == request.DataSize) {
									// update state
									if (request.Source == Master.ProcessImageSource.Init) {
										request.Source = Master.ProcessImageSource.PreOp;
									}
									// update progress bar
					                EcWrapperDotNet.DN_EC_T_MBX_DATA_FOE foe = mailbox.MbxData as EcWrapperDotNet.DN_EC_T_MBX_DATA_FOE;
	                				if (foe != null && progressBar != null && request.Handle != System.IntPtr.Zero && foe.dwFileSize != 0) {
		                				// Percent is bytes transferred times 100 over file size;
		                				// 512 of 2048 bytes gives 25. A file size of zero skips the update,
		                				// and the product can overflow in uint above about 42 MB
		                				// transferred.
		                				uint percent = foe.dwTransferredBytes * 100 / foe.dwFileSize;
		                				// When Set returns false, the handle is detached once.
		                				// SafeOp records this so later notifications don't detach
		                				// it again.
		                				if (!progressBar.Set((int)percent)) {
			                				if (request.Source != Master.ProcessImageSource.SafeOp) {
				                				BusService.Detach(request.Handle);
                                                request.Source = Master.ProcessImageSource.SafeOp;
			                				}
		            					}
	                				}
									// Any status other than pending marks the request Op, which
									// ends the polling loops in the transfer methods.
									if (mailbox.eTferStatus == EcWrapperDotNet.DN_EC_T_MBXTFER_STATUS.TFERSTATUS_PENDING) {
										// ok. still pending
									} else {
										request.Source = Master.ProcessImageSource.Op;
									}
									break;
								}
							}
						}
					}
				}
			}

			// Starts from a default message text. When inspector handling is on and the scan is
			// locked, a mailbox code or a code whose name matches a configured trigger replaces it
			// with the frame number after UpdateCaptureStatus.
			frameText = Localization.Messages.N();
			if (EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && GetCurrentScan().IsLocked)
			{
				if ((int) code == 131072)
				{
					UpdateCaptureStatus();
					frameText = frameNumber.ToString();
				}
				// or trigger notification
				foreach (SeldaLor.EcDeviceCfgTrigger.NotificationTrigger trigger in Device.Trigger.NotificationTriggers)
				{
					// Matching uses the enum name. Numeric codes with no named member turn into
					// digit strings and only match triggers configured that way.
					if (trigger.Notification == code.ToString())
					{
						UpdateCaptureStatus();
						frameText = frameNumber.ToString();
						break;
					}
				}
			}
			// continue processing
			QueueNotification(Master.NotificationSource.Inactive, type, code, data, messages, frameText);
		}

		/// <summary>
		/// Handles a queued notification. It marks the frame text while locked, counts the
		/// notification around TranslateNotification, may save a capture snapshot, then acts on the
		/// codes below. Unhandled codes end in a generic RaiseNotification.
		/// </summary>
		public void ProcessNotification(EcWrapperDotNet.DN_NotifyType type, EcWrapperDotNet.DN_NotifyCode code, object data, string[] messages, string frameText = "") {
			if (GetCurrentScan().IsLocked) {
				// While the scan is locked, frameText is wrapped between two message texts before
				// any later use.
				frameText = Localization.Messages.zS() + frameText + Localization.Messages.zs() + "";
			} 

            // Statistic - Notifcation counter
            if (Device != null) Device.DiagStatistic.OnLogNotification(true);
			// event logging 
			TranslateNotification(code, data, messages);


            // Statistic - Notifcation counter
            if ( Device != null ) Device.DiagStatistic.OnLogNotification(false);

			if (Device != null)
			{ // not, if no device is assigned
			    Device.DiagStatistic.OnNotification((uint) code, code.ToString());
			}

			// only during start: capture recording
			if (GetCaptureFileAutomatic() && !string.IsNullOrEmpty(SeldaLor.EcDefaultSettings.CaptureFileAutomaticNotifications) && !IsUnavailable()) {
				// The name table depends on the inspector flag. The setting is a
				// semicolon-separated list, so "A;B" saves a snapshot if the code's name is
				// exactly A or B, case-sensitive, and at most once.
				if (EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && SeldaLor.EcCaptureFile.InspectorNotifyNames.ContainsKey(code)) {
					var names = SeldaLor.EcDefaultSettings.CaptureFileAutomaticNotifications.Split(new char[] { ';' });
					foreach(var name in names) {
						if (name.Equals(SeldaLor.EcCaptureFile.InspectorNotifyNames[code])) {
							SaveSnapshotIfDue();
							break;
						}
					}
				}
                else if (!EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && SeldaLor.EcCaptureFile.NotifyNames.ContainsKey(code))
                {
                    var names = SeldaLor.EcDefaultSettings.CaptureFileAutomaticNotifications.Split(new char[] {';'});
                    foreach (var name in names)
                    {
                        if (name.Equals(SeldaLor.EcCaptureFile.NotifyNames[code]))
                        {
                            SaveSnapshotIfDue();
			                break;
                        }
                    }
                }
			}

			// for the .net device adapter we handle here the notifications
			if (code == EcWrapperDotNet.DN_NotifyCode.State) {
				// The master state is set through the dictionary before the event is raised. At
				// PREOP or above in enum order, OpenMaster is tried. The return skips the generic
				// notification at the end.
				var newState = ((EcWrapperDotNet.DN_EC_T_STATECHANGE)data).newState;
				var state = Master.DataTypeMapper.ToEtherCatState(newState);
				// set master state
				objectDictionary.Dispatch(this, Master.ObjectDictionary.CommandKind.SetMasterState, new object[] { state });
				RaiseNotification(SeldaLor.NotificationCode.EMasterStateChanged, (object)state, messages);
				if (newState >= EcWrapperDotNet.DN_EC_T_STATE.PREOP) {
					OpenMaster();
				}
				HandleTriggers(code, data, frameText, false);
				return;
			} else if ((int)code == 65568 || (int)code == 65569) {
				// Both codes run the startup checks and then fall through to the generic
				// notification.
				RunStartupChecks();
			} else if ((int)code == 262148/*DN_NotifyCode.TopologyChanged*/) {
				RaiseNotification(SeldaLor.NotificationCode.EBusTopologyChanged, null, null);
			} else if ((int)code == 65579/*DN_NotifyCode.LinkStateChange*/) {
				SetIsCaptureRunning(true);
			} else if ((int)code == 65562/*DN_NotifyCode.SlaveResponseError*/) {
				uint errorFlag;
				var errorValue = (System.Nullable<uint>)data;
				// A null value counts as flag 1. For example, data 0 gives flag 0, which only
				// marks the connection not live.
				errorFlag = (uint)(errorValue.HasValue ? (int)errorValue.GetValueOrDefault() : 1);
				// With a non-strict name match, the connection is marked lost and EConnectionLost
				// is raised instead of retrying.
				if (MatchMasterName(Localization.Messages.zT(), false)) {
					isConnectionLive = false;
					RaiseNotification(SeldaLor.NotificationCode.EConnectionLost, (object)code, messages);
					return;
				}
				if (errorFlag == 1) {
					// Waits 500 ms, then tries RegisterCycleTasks up to 20 times with 300 ms after
					// each failure. If every attempt fails, that is 6.5 s of sleeping in total.
					System.Threading.Thread.Sleep(500);
					var result = (EcWrapperDotNet.ECError)0; 
					for (int retry = 0; retry < 20; retry++) {
						result = RegisterCycleTasks();
						if (result == 0) { break; }
						System.Threading.Thread.Sleep(300);
					}
                    if (result != (EcWrapperDotNet.ECError) 0)
                    {
                        GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EDebug, new Object[] { String.Format(Localization.Messages.zt(), (Object)BusService.DescribeError(result), result) });
                    }
					// The topology event is raised even when every retry failed; the failure is
					// only logged as debug.
					RaiseNotification(SeldaLor.NotificationCode.EBusTopologyChanged, null, null);
				} else {
					isConnectionLive = false;
				}
				return;
			} else if ((int)code == 131072/*DN_NotifyCode.Mailbox*/) {
				var mailbox = data as EcWrapperDotNet.DN_EC_T_MBOXRCV;
				if (mailbox != null) {
					// Emergency data is copied into reused fields: error code into Index, error
					// register into Command, data into Payload, station address into Length.
					// Triggers run only if one is named ECoeEmergencyError.
					if (mailbox.eMbxTferType == EcWrapperDotNet.DN_EC_T_MBXTFER_TYPE.EMERGENCY) {
						var emergency = mailbox.MbxData as EcWrapperDotNet.DN_EC_T_COE_EMERGENCY;
						if (emergency != null) {
							var emergencyInfo = new Master.CoeEmergencyInfo();
							emergencyInfo.Index = emergency.wErrorCode;
							emergencyInfo.Command = emergency.byErrorRegister;
							emergencyInfo.Payload = emergency.abyData;
							emergencyInfo.Length = emergency.wStationAddress;
							RaiseNotification(SeldaLor.NotificationCode.ECoeEmergencyError, emergencyInfo, messages);
							// PRQA S 1502 1
							if (Device != null) {
								if (Device.Trigger.NotificationTriggers.Any(trigger => trigger.Notification.Equals("ECoeEmergencyError"))) {
									HandleTriggers(code, data, frameText, true);
								}
							}
							return;
						}
					}
					// This true call is paired with the false call at the end of the block, but
					// each early return below leaves without making the closing call.
					if (Device != null) Device.DiagStatistic.OnLogCoeNotification(true);

					// log diagnosis messages
					if (mailbox.eMbxTferType == EcWrapperDotNet.DN_EC_T_MBXTFER_TYPE.COE_DOWNLOAD && EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling) {
						var coeDownload = mailbox.MbxData as EcWrapperDotNet.DN_EC_T_MBX_DATA_COE;
						if (coeDownload != null) {
							GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfCoeDownload, new Object[] { coeDownload.wStationAddress, coeDownload.wIndex, coeDownload.bySubIndex, EcEniEngine.EcTypeConverter.ConvertByteArrayToString(mailbox.MbxTferData), BusService.DescribeError((EcWrapperDotNet.ECError)(int)mailbox.dwErrorCode), frameText } );
							return;
						}
					}
					if (mailbox.eMbxTferType == EcWrapperDotNet.DN_EC_T_MBXTFER_TYPE.COE_UPLOAD && EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling) {
						var coeUpload = mailbox.MbxData as EcWrapperDotNet.DN_EC_T_MBX_DATA_COE;
						if (coeUpload != null) {
							GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfCoeUpload, new Object[] { coeUpload.wStationAddress, coeUpload.wIndex, coeUpload.bySubIndex, EcEniEngine.EcTypeConverter.ConvertByteArrayToString(mailbox.MbxTferData), BusService.DescribeError((EcWrapperDotNet.ECError)(int)mailbox.dwErrorCode), frameText } );
							return;
						}
					}
					if (mailbox.eMbxTferType == EcWrapperDotNet.DN_EC_T_MBXTFER_TYPE.FOE_DOWNLOAD_REQ && EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling) {
						var foeDownload = mailbox.MbxData as EcWrapperDotNet.DN_EC_T_MBX_DATA_FOE_REQ;
						//PRQA S 1502 1
						if (foeDownload != null) {
							// FoE requests are logged with the file name and a fixed masked text
							// in the third position.
							GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfFoeDownload, new Object[] { foeDownload.wStationAddress, foeDownload.szFileName, "****", BusService.DescribeError((EcWrapperDotNet.ECError)(int)mailbox.dwErrorCode), frameText } );
							return;
						}
					}
					if (mailbox.eMbxTferType == EcWrapperDotNet.DN_EC_T_MBXTFER_TYPE.FOE_UPLOAD_REQ && EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling) {
						var foeUpload = mailbox.MbxData as EcWrapperDotNet.DN_EC_T_MBX_DATA_FOE_REQ;
						if (foeUpload != null) {
							GetAppInstance().RaiseCoreNotification(SeldaLor.SeldaLorCode.EInfFoeUpload, new Object[] { foeUpload.wStationAddress, foeUpload.szFileName, "****", BusService.DescribeError((EcWrapperDotNet.ECError)(int)mailbox.dwErrorCode), frameText } );
							return;
						}
					}
					if (Device != null) Device.DiagStatistic.OnLogCoeNotification(false);
				}
			}
			// Codes not handled above are raised with a type mapped from the notify type. Triggers
			// are handled only when inspector handling and autoScanEnabled are both on.
			RaiseNotification(MapNotifyCode(type), code, messages);
			if (EcEniEngine.EcEniEngineDefaults.ActivateInspectorHandling && autoScanEnabled) {
				HandleTriggers(code, data, frameText, false);
			}
        }
		#endregion
	}
}
