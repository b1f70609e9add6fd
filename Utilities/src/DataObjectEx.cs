/*
 * Exposes a set of items to a shell data transfer as file descriptors plus per-file contents,
 * where each file's bytes come from decrypting its source file through the supplied CryptoSafeData
 * object at request time. The COM GetData entry records which file index a FileContents request
 * wants, prefers an HGLOBAL medium when allowed, and hands off to GetDataHere. The managed GetData
 * override answers FileGroupDescriptorW and FileContents requests by storing freshly built streams
 * with SetData before the base lookup returns them. GetFileDescriptor writes a count followed by
 * one marshalled FILEDESCRIPTOR per item, and RetrieveFileDescriptor parses one such record back
 * from a stream.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.ConstrainedExecution;
using System.Runtime;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Permissions;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;

namespace Utilities
{
    public class DataObjectEx : DataObject, System.Runtime.InteropServices.ComTypes.IDataObject
    {
        public const string PrivateClipboardFormat = "CryptoSafeDataObjectItem";

        public struct DataObjectItem
        {
            public string FileName;
            public string HashName;
            public string SourceFileName;
            public DateTime WriteTime;
            public long FileSize;
            public uint FileAttributes;
            public string ParentFolder;
        }

        private DataObjectItem[] m_SelectedItems;
        /// <summary>
        /// Index of the file last asked for through a COM FileContents request. It stays 0 until
        /// such a request arrives, and every later managed FileContents call reuses it.
        /// </summary>
        private int m_lindex;
        private CryptoSafeData mCryptoSafe = null;

        /// <summary>
        /// The array is kept by reference, so later changes to its elements show up in the
        /// descriptors and contents. A null array skips the descriptor branch, and FileContents
        /// then yields null.
        /// </summary>
        public DataObjectEx(DataObjectItem[] selectedItems, CryptoSafeData cryptoSafe)
        {
            m_SelectedItems = selectedItems;
            mCryptoSafe = cryptoSafe;
        }

        /// <summary>
        /// The sequential Unicode layout totals 592 bytes: 4 for flags, 16 for the CLSID, 8 each
        /// for size and point, 4 for attributes, 8 for each of the three FILETIMEs, 4 for each size
        /// half, and 520 for the 260-character name. RetrieveFileDescriptor reads the same offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct FILEDESCRIPTOR
        {
            public uint dwFlags;
            public Guid clsid;
            public Size sizel;
            public Point pointl;
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
        }

        /// <summary>
        /// Rebuilds the stream on every request for these two formats and stores it with SetData,
        /// so base.GetData returns the current result. Format names are compared ignoring case. For
        /// FileContents the file index comes from m_lindex, not from this call.
        /// </summary>
        public override object GetData(string format, bool autoConvert)
        {
            if (string.Compare(format, "FileGroupDescriptorW", StringComparison.OrdinalIgnoreCase) == 0 && m_SelectedItems != null)
            {
                this.SetData("FileGroupDescriptorW", GetFileDescriptor(m_SelectedItems));
            }
            else if (string.Compare(format, "FileContents", StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.SetData("FileContents", GetFileContents(m_SelectedItems, m_lindex));
            }

            return base.GetData(format, autoConvert);
        }

        /// <summary>
        /// When implemented by a class, gets data from a drop target.
        /// </summary>
        /// <param name="formatetc">A <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC"></see> that describes the format of the data to retrieve</param>
        /// <param name="medium">When this method returns, contains a <see cref="T:System.Runtime.InteropServices.ComTypes.STGMEDIUM"></see> that describes the retrieved data.</param>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        void System.Runtime.InteropServices.ComTypes.IDataObject.GetData(ref FORMATETC formatetc,
                                              out STGMEDIUM medium)
        {
            // Only a FileContents request updates m_lindex; requests for other formats leave the
            // previous index in place.
            if (formatetc.cfFormat == (short)DataFormats.GetFormat("FileContents").Id)
                m_lindex = formatetc.lindex;
            medium = new STGMEDIUM();

            // GetTymedUseable succeeds if any requested medium bit is in ALLOWED_TYMEDS. For
            // example, a request for TYMED_FILE alone fails and raises DV_E_TYMED below.
            if (GetTymedUseable(formatetc.tymed))
            {
                // When HGLOBAL is among several requested media, it is chosen first. A 1-byte
                // movable, zero-initialised block is allocated up front so GetDataHere receives a
                // valid handle.
                if ((formatetc.tymed & TYMED.TYMED_HGLOBAL) != 0)
                {
                    medium.tymed = TYMED.TYMED_HGLOBAL;
                    medium.unionmember = NativeMethods.GlobalAlloc(
                        NativeMethods.GHND | NativeMethods.GMEM_DDESHARE, 1);
                    if (medium.unionmember == IntPtr.Zero)
                    {
                        throw new OutOfMemoryException();
                    }

                    try
                    {
                        ((System.Runtime.InteropServices.ComTypes.IDataObject)this).GetDataHere(ref formatetc, ref medium);
                    }
                    catch
                    {
                        // If filling fails, the block allocated here is released and the handle
                        // cleared before rethrowing, so the caller never receives it.
                        NativeMethods.GlobalFree(new HandleRef(medium, medium.unionmember));
                        medium.unionmember = IntPtr.Zero;
                        throw;
                    }
                }
                else
                {
                    // For the other allowed media, the requested tymed flags are copied as they
                    // stand, possibly with several bits set, and GetDataHere fills the medium.
                    medium.tymed = formatetc.tymed;
                    ((System.Runtime.InteropServices.ComTypes.IDataObject)this).GetDataHere(ref formatetc, ref medium);
                }
            }
            else
            {
                // DV_E_TYMED
                Marshal.ThrowExceptionForHR(unchecked((int)0x80040069));
            }
        }

        /// <summary>
        /// Lists the media accepted by the COM GetData. TYMED_FILE and TYMED_ISTORAGE are absent,
        /// so requests limited to those are refused.
        /// </summary>
        public static readonly TYMED[] ALLOWED_TYMEDS = new[]
                                                            {
                                                                TYMED.TYMED_HGLOBAL,
                                                                TYMED.TYMED_ISTREAM,
                                                                TYMED.TYMED_ENHMF,
                                                                TYMED.TYMED_MFPICT,
                                                                TYMED.TYMED_GDI
                                                            };

        private static bool GetTymedUseable(TYMED tymed)
        {
            for (int i = 0; i < ALLOWED_TYMEDS.Length; i++)
            {
                if ((tymed & ALLOWED_TYMEDS[i]) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses one record in the layout above from the stream's current position, in machine
        /// byte order. To read the first descriptor of a GetFileDescriptor stream, the 4-byte count
        /// must be consumed first. Any exception keeps the fields read so far and sets an empty
        /// name.
        /// </summary>
        public static FILEDESCRIPTOR RetrieveFileDescriptor(MemoryStream stream)
        {
            FILEDESCRIPTOR fd = new FILEDESCRIPTOR();
            try
            {
                byte[] b = new byte[4];

                stream.Read(b, 0, b.Length);
                fd.dwFlags = BitConverter.ToUInt32(b, 0);

                b = new byte[Marshal.SizeOf(fd.clsid)];
                stream.Read(b, 0, b.Length);
                fd.clsid = new Guid(b);

                // The size and point bytes are read only to advance past them; those fields stay
                // zero in the result.
                b = new byte[Marshal.SizeOf(fd.sizel)];
                stream.Read(b, 0, b.Length);

                b = new byte[Marshal.SizeOf(fd.pointl)];
                stream.Read(b, 0, b.Length);

                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.dwFileAttributes = BitConverter.ToUInt32(b, 0);

                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.ftCreationTime.dwLowDateTime = BitConverter.ToInt32(b, 0);
                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.ftCreationTime.dwHighDateTime = BitConverter.ToInt32(b, 0);

                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.ftLastAccessTime.dwLowDateTime = BitConverter.ToInt32(b, 0);
                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.ftLastAccessTime.dwHighDateTime = BitConverter.ToInt32(b, 0);

                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.ftLastWriteTime.dwLowDateTime = BitConverter.ToInt32(b, 0);
                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.ftLastWriteTime.dwHighDateTime = BitConverter.ToInt32(b, 0);

                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.nFileSizeHigh = BitConverter.ToUInt32(b, 0);
                b = new byte[4];
                stream.Read(b, 0, b.Length);
                fd.nFileSizeLow = BitConverter.ToUInt32(b, 0);

                // The marshalled name field is 260 UTF-16 characters, or 520 bytes, long.
                b = new byte[520];
                stream.Read(b, 0, b.Length);
                string name = "";
                // Decodes up to 260 little-endian UTF-16 units by hand and stops at the first NUL.
                // For example, the bytes 41 00 42 00 00 00 give "AB".
                for (int i = 0; i < b.Length >> 1; i++)
                {
                    int j = i * 2;
                    char ch = (char)((b[j + 1] << 8) | b[j]);
                    if (ch == '\0')
                        break;

                    name += ch;
                }
                fd.cFileName = name;
            }
            catch (Exception)
            {
                fd.cFileName = "";
            }

            return fd;
        }

        /// <summary>
        /// The output is a 4-byte item count followed by one 592-byte record per item, so two items
        /// give 4 + 2 × 592 = 1188 bytes. A null array throws here, so GetData only calls this when
        /// m_SelectedItems is set.
        /// </summary>
        private MemoryStream GetFileDescriptor(DataObjectItem[] SelectedItems)
        {
            MemoryStream outStream = new MemoryStream();

            outStream.Write(BitConverter.GetBytes(SelectedItems.Length), 0, 4);
            // One struct is reused for all items. Every field set in the loop is overwritten on
            // each pass, and the rest stay zero.
            FILEDESCRIPTOR fd = new FILEDESCRIPTOR();
            foreach (DataObjectItem source in SelectedItems)
            {
                fd.cFileName = source.FileName;

                DateTime writeTime = source.WriteTime;
                // The UTC FILETIME tick count is split into high and low 32-bit halves, as is the
                // 64-bit file size below.
                long converttime = writeTime.ToFileTimeUtc();
                fd.dwFileAttributes = source.FileAttributes;
                fd.ftLastWriteTime.dwHighDateTime = (int)(converttime >> 32);
                fd.ftLastWriteTime.dwLowDateTime = (int)(converttime & 0xffffffff);
                fd.nFileSizeHigh = (uint)(source.FileSize >> 32);
                fd.nFileSizeLow = (uint)(source.FileSize & 0xffffffff);
                // The same flag value is written for every item.
                fd.dwFlags = 0x4000 | 0x40 | 0x20 | 0x4;

                // The struct passes through unmanaged memory to obtain its marshalled byte image,
                // with the name inlined as UTF-16. The buffer is freed right after the copy, and
                // the bytes are then appended.
                int Size = Marshal.SizeOf(fd);
                IntPtr pFD = Marshal.AllocHGlobal(Size);
                Marshal.StructureToPtr(fd, pFD, true);
                byte[] bytes = new byte[Size];
                Marshal.Copy(pFD, bytes, 0, Size);
                Marshal.FreeHGlobal(pFD);

                outStream.Write(bytes, 0, bytes.Length);
            }

            return outStream;
        }

        /// <summary>
        /// Returns the stream from DecryptFromDisk for the item at FileNumber, or null when the
        /// array is null or the index is past its end.
        /// </summary>
        private MemoryStream GetFileContents(DataObjectItem[] SelectedItems, int FileNumber)
        {
            MemoryStream allbytes = null;
            if (SelectedItems != null && FileNumber < SelectedItems.Length)
            {
                DataObjectItem source = SelectedItems[FileNumber];
                allbytes = mCryptoSafe.DecryptFromDisk(source.SourceFileName);
            }

            return allbytes;
        }
    }
}
