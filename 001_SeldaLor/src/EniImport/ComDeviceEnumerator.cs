/*
 * Builds a list of display names by creating a COM catalog object through CoCreateInstance, asking
 * it for an item keyed by two GUIDs, and walking the enumerator reached from that item one entry
 * at a time. Each entry is read through IDeviceProperties, and its display name is kept only when
 * its description starts with a fixed decoded prefix and its GetCount call does not throw. Any
 * failure is swallowed, and the names collected up to that point are returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EniImport
{
    internal class ComDeviceEnumerator
    {
        /// <summary>
        /// The whole body sits inside a catch-all, so a failed creation or cast yields an empty
        /// list, and a failure partway through returns the names already added.
        /// </summary>
        public static List<string> ListDeviceNames()
        {
            var rs = new List<string>();
            try
            {
                object objConn;
                // If creation fails, objConn is null, so service is null, the next call throws
                // into the outer catch, and an empty list is returned.
                int hr = NativeMethods.CoCreateInstance(ref ComGuids.CatalogClassId, null, NativeMethods.ClassContext, ref ComGuids.CatalogInterfaceId, out objConn);
                var service = objConn as IDeviceService;
                service.Release(IntPtr.Zero);

                object objItem;
                // The returned item is used as IDeviceQuery, and its current object serves as the
                // enumerator.
                service.CreateItem(ref ComGuids.EnumeratorInterfaceId, ref ComGuids.ServiceInterfaceId, out objItem);
                object objEnum;
                (objItem as IDeviceQuery).GetCurrent(out objEnum);
                IDeviceEnumerator enum_info;
                enum_info = objEnum as IDeviceEnumerator;
                enum_info.Reset();
                object objCatgInfo;
                IDeviceProperties catgInfo = null;
                int pNum = 256;
                // The first element is fetched before the loop so that the do-while body can test
                // it first; a null element ends the walk whatever Next returned.
                enum_info.Next(1, out objCatgInfo, out pNum);
                catgInfo = objCatgInfo as IDeviceProperties;

                // The loop repeats while Next returns 0 (S_OK); each pass handles the current
                // element, releases it, and then fetches the next one.
                do
                {
                    if (catgInfo == null)
                    {
                        break;
                    }
                    string categoryName;
                    ((IDeviceProperties)catgInfo).GetDisplayName(out categoryName);
                    int chk;
                    string s;
                    ((IDeviceProperties)catgInfo).GetDescription(out s);
                    // GetCount and the prefix test share one try, so an entry whose GetCount
                    // throws, or whose description is null, is skipped and the walk continues.
                    try
                    {
                        ((IDeviceProperties)catgInfo).GetCount(out chk);
                        if (s.StartsWith(slConverter.decodeBase64("RUMtQVQ=")))
                        {
                            rs.Add(categoryName);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Each element's COM reference is released before the variable is overwritten
                    // by the next fetch.
                    Marshal.ReleaseComObject(catgInfo);
                    hr = enum_info.Next(1, out objCatgInfo, out pNum);
                    catgInfo = objCatgInfo as IDeviceProperties;
                    GC.Collect();
                } while (hr == 0);
                Marshal.ReleaseComObject(enum_info);
                Marshal.ReleaseComObject(objConn);
                GC.Collect();
            }
            catch (Exception)
            {
            }
            return rs;
        }

        /// <summary>
        /// These are mutable static fields because CoCreateInstance and CreateItem take the GUIDs
        /// by ref, and a ref argument needs assignable storage.
        /// </summary>
        public abstract class ComGuids
        {
            public static Guid CatalogClassId = new Guid(slConverter.decodeBase64("zkKukRBu0RGqz wBYfwScg="));
            public static Guid CatalogInterfaceId = new Guid(slConverter.decodeBase64("DvFgQwM5ETuq3wAHfpDsbA=="));
            public static Guid EnumeratorInterfaceId = new Guid("4D36E972-E325-11CE-BFC1-08002BE10318");
            public static Guid ServiceInterfaceId = new Guid("B0BC9B80-B232-11DE-A55C-0019DBF41B35");
        }

        /// <summary>
        /// Calls on an IUnknown-based interface bind by vtable position, so the member order in
        /// each interface below must stay as declared; reordering or removing a member shifts every
        /// later call.
        /// </summary>
        [Guid("C0E8AE92-306E-11D1-AACF-00805FC1270E")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(true)]
        interface IDeviceEnumerator
        {
            /// <summary>
            /// celt is 1 here, so at most one element is returned per call.
            /// </summary>
            int Next([In][MarshalAs(UnmanagedType.U4)] int celt,
                [MarshalAs(UnmanagedType.IUnknown)] out Object item,
                [MarshalAs(UnmanagedType.U4)] out int pceltFetched);

            int Skip([In][MarshalAs(UnmanagedType.U4)] int celt);
            int Reset();

            int Clone([MarshalAs(UnmanagedType.IUnknown)] out Object enum_info);
        }

        [Guid("C0E8AE99-306E-11D1-AACF-00805FC1270E")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(true)]
        interface IDeviceProperties
        {
            int GetName([MarshalAs(UnmanagedType.LPWStr)] out string name);
            int SetName([In][MarshalAs(UnmanagedType.LPWStr)] string name);
            int GetId([MarshalAs(UnmanagedType.LPWStr)] out string id);
            int GetPath([MarshalAs(UnmanagedType.LPWStr)] out string path);
            int GetFlags([MarshalAs(UnmanagedType.U4)] out int flags);
            int GetClassId([Out] Guid classId);
            int GetDescription([MarshalAs(UnmanagedType.LPWStr)] out string description);
            int GetInterface([Out] Guid interfaceId);
            int GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string displayName);
            int GetCount([MarshalAs(UnmanagedType.U4)] out int count);
            int GetHandle([Out][MarshalAs(UnmanagedType.U4)] nint handle);
            int Bind([In] nint handle, [In][MarshalAs(UnmanagedType.U4)] int bufferSize, [In][MarshalAs(UnmanagedType.IUnknown)] Object target);
        }

        [Guid("C0E8AE93-306E-11D1-AACF-00805FC1270E")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(true)]
        interface IDeviceService
        {
            int Release(nint reserved);
            int Connect();
            int Disconnect();
            int Refresh();
            int GetItem(nint handle, [MarshalAs(UnmanagedType.IUnknown)] out Object item);
            int OpenItem([In][MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.IUnknown)] out Object item);
            int CreateItem([In] ref Guid classId, ref Guid interfaceId, [MarshalAs(UnmanagedType.IUnknown)] out Object item);
        }

        [Guid("C0E8AE97-306E-11D1-AACF-00805FC1270E")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(true)]
        interface IDeviceQuery
        {
            int Query([In][MarshalAs(UnmanagedType.LPWStr)] string filter, [MarshalAs(UnmanagedType.IUnknown)] out Object result);
            int GetCurrent([MarshalAs(UnmanagedType.IUnknown)] out Object current);
        }

        public class NativeMethods
        {
            /// <summary>
            /// Passed as dwClsContext; 1 is the COM in-process server context.
            /// </summary>
            public static UInt32 ClassContext = 1;

            [DllImport("ole32.Dll")]
            public static extern int CoCreateInstance(ref Guid rclsid,
                [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter,
                uint dwClsContext,
                ref Guid riid,
                [MarshalAs(UnmanagedType.IUnknown)] out object o);
        }
    }
}
