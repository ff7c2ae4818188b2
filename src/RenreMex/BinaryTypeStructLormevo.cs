/*
 * Converts a fixed-layout cell record between the struct, byte arrays and native pointers using
 * Marshal. The array fields get their lengths only from unmarshalling, so
 * InitializeBinaryTypeStructLormevo builds them by reading a zeroed buffer of the marshalled size
 * and then clears them. Each conversion catches exceptions, traces them, and then returns null or
 * leaves the struct unchanged. Equals and GetHashCode both go through ToString, so the trimmed
 * cell ID and the count decide the hash.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace AuroraCellTracker.RenreMex {
    /// <summary>
    /// Fixed-size cell record whose layout matches a native buffer; the arrays stay null until
    /// sized by unmarshalling, so call InitializeBinaryTypeStructLormevo before use.
    /// </summary>
    internal struct BinaryTypeStructLormevo {
        /// <summary>
        /// The field order and SizeConst values set the native layout that every conversion here
        /// relies on.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public char[] Char_CellID;
        [MarshalAs(UnmanagedType.I4)]
        public int intCount; // count
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 170)]
        public byte[] byteTest;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] uintTest;

        public void InitializeBinaryTypeStructLormevo() {
            if (null == Char_CellID) {
                // A null Char_CellID means the arrays were never allocated; unmarshalling a zeroed
                // buffer of the struct's own size yields arrays of the SizeConst lengths.
                byte[] byteStruct = new byte[Marshal.SizeOf(typeof(BinaryTypeStructLormevo))];
                this = (BinaryTypeStructLormevo)ByteToStCellStruct(byteStruct);
            }

            this.intCount = 0;
            Array.Clear(byteTest, 0, byteTest.Length);
            Array.Clear(uintTest, 0, uintTest.Length);
            Array.Clear(Char_CellID, 0, Char_CellID.Length);
        }

        // Converting a managedobject To An unmanaged bytearray
        // Struct To Byte[] 형태로 변경
        public byte[] StCellStructToByte() {
            try {
                int size = Marshal.SizeOf(typeof(BinaryTypeStructLormevo));
                byte[] byteUnMngArr = new byte[size];

                // The buffer is pinned so StructureToPtr writes to a fixed address; false is
                // passed because the fresh buffer holds no old native data to free.
                GCHandle gcPin = GCHandle.Alloc(byteUnMngArr, GCHandleType.Pinned);
                Marshal.StructureToPtr(this, gcPin.AddrOfPinnedObject(), false);
                gcPin.Free();

                return byteUnMngArr;
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in StCellStructToByte");
            }

            return null;
        }

        public object IntptrToBinaryTypeStructLormevo(IntPtr p, int nbyteSize) {

            try {
                int size = Marshal.SizeOf(typeof(BinaryTypeStructLormevo));
                // 크기 같아야함!
                if(nbyteSize == size) {
                    if(Marshal.SizeOf(this) != size) {
                        InitializeBinaryTypeStructLormevo();
                    }

                    if(Marshal.SizeOf(this) == size) {
                        this = (BinaryTypeStructLormevo)Marshal.PtrToStructure(p, typeof(BinaryTypeStructLormevo));
                        return this;
                    }
                }
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in IntptrToBinaryTypeStructLormevo");
            }

            return null;
        }

        // Byte[] To Struct형태로 변경
        public object ByteToStCellStruct(byte[] data) {
            try {
                Type type = typeof(BinaryTypeStructLormevo);
                int size = Marshal.SizeOf(type);
                // Shorter data returns null; longer data has only its first size bytes read.
                if(size > data.Length) return null;

                // PtrToStructure needs a pointer, so the bytes go through unmanaged memory that is
                // freed once the struct has been copied out.
                IntPtr buf = Marshal.AllocHGlobal(size);
                Marshal.Copy(data, 0, buf, size);
                Object ret = Marshal.PtrToStructure(buf, type);
                Marshal.FreeHGlobal(buf);
                return ret;
            }
            catch(Exception e) {
                Trace.WriteLine("Error[" + e.Message + "] in ByteToStCellStruct");
            }

            return null;
        }

        public void SelfStructFromByte(byte[] data) {
            try {
                // A null result makes the unboxing cast throw; the exception is traced and the
                // struct keeps its old contents.
                this = (BinaryTypeStructLormevo)ByteToStCellStruct(data);
            }
            catch(Exception e) {
                Trace.WriteLine("Error[" + e.Message + "] in SelfStructFromByte");
            }
        }

        public override bool Equals(object obj) {
            try {
                // Hash codes and contents are compared.
                if(this.GetHashCode() == obj.GetHashCode()) {
                    BinaryTypeStructLormevo objCompare = (BinaryTypeStructLormevo)obj;
                    if(this.Char_CellID.SequenceEqual(objCompare.Char_CellID) &&
                       this.byteTest.SequenceEqual(objCompare.byteTest) &&
                       this.uintTest.SequenceEqual(objCompare.uintTest) &&
                       this.intCount == objCompare.intCount)
                        return true;
                }
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in Equals");
            }

            return false;
        }


        public override int GetHashCode() {
            // The trimmed cell ID's string hash plus the count; the same ID with counts 1 and 2
            // gives hashes that differ by one.
            return (this.ToString().GetHashCode() + this.intCount.GetHashCode());
        }

        public void SetString(string strCellID) {
            try {
                // An empty ID leaves the current array untouched.
                if(strCellID.Length > 0) {
                    var arr = System.Text.Encoding.UTF8.GetBytes(strCellID);
                    // Bytes are widened to chars one by one, and IDs longer than 10 bytes are cut
                    // off; the rest is cleared.
                    Array.Clear(this.Char_CellID, 0, this.Char_CellID.Length);
                    Array.Copy(arr, this.Char_CellID, Math.Min(arr.Length, 10));
                }
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in SetString");
            }
        }

        public override string ToString() {
            try {
                // Trailing padding is removed, so "AB" followed by eight '\0' reads back as "AB";
                // a null array lands in the catch and gives an empty string.
                return new string(Char_CellID).TrimEnd('\r', '\n', '\0');
            }
            catch(Exception ex) {
                Trace.WriteLine("Error[" + ex.Message + "] in ToString");
            }

            return "";
        }
    }
}
