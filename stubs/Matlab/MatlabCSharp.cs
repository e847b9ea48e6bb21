// Stand-in for the MATLAB Compiler 4 C# helper (UtilityMatlabCompilerVer4.MatlabCSharp): builds and reads
// the mxArray handles that the jitter-filter stand-in (ApplyJitterFilter.c) takes and returns.
//
// An mxArray handle here is a block of native memory (Marshal.AllocHGlobal here, malloc in the C library):
//   offset 0  int32  magic 0x4D584152 ("MXAR")
//   offset 4  int32  kind: 1 = real double matrix, 2 = char string
//   offset 8  int64  count: number of doubles, or string bytes (UTF-8) without the closing NUL
//   offset 16        the doubles, or the string bytes followed by a NUL
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UtilityMatlabCompilerVer4
{
    public static class MatlabCSharp
    {
        internal const int Magic = 0x4D584152;
        internal const int KindDouble = 1;
        internal const int KindChar = 2;
        internal const int HeaderSize = 16;

        public static IntPtr double2mxArray_scalarReal(double value)
        {
            IntPtr array = mAllocate(KindDouble, 1, sizeof(double));
            Marshal.Copy(new double[] { value }, 0, IntPtr.Add(array, HeaderSize), 1);
            return array;
        }

        public static IntPtr double2mxArray_vectorRowReal(double[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            IntPtr array = mAllocate(KindDouble, values.Length, (long)values.Length * sizeof(double));
            if (values.Length > 0)
            {
                Marshal.Copy(values, 0, IntPtr.Add(array, HeaderSize), values.Length);
            }
            return array;
        }

        public static IntPtr mxCreateString(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            IntPtr array = mAllocate(KindChar, bytes.Length, bytes.Length + 1);
            Marshal.Copy(bytes, 0, IntPtr.Add(array, HeaderSize), bytes.Length);
            Marshal.WriteByte(array, HeaderSize + bytes.Length, 0);
            return array;
        }

        public static void WriteDoubleScalarRealValue(IntPtr array, double value)
        {
            mCheck(array, KindDouble, 1);
            Marshal.Copy(new double[] { value }, 0, IntPtr.Add(array, HeaderSize), 1);
        }

        public static void WriteDoubleVectorRowRealValues(IntPtr array, double[] values, int n)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (n < 0 || n > values.Length)
            {
                throw new ArgumentOutOfRangeException("n", n, "n must lie between 0 and the length of values");
            }
            mCheck(array, KindDouble, n);
            if (n > 0)
            {
                Marshal.Copy(values, 0, IntPtr.Add(array, HeaderSize), n);
            }
        }

        public static double mxArray2double_scalarReal(IntPtr array)
        {
            mCheck(array, KindDouble, 1);
            double[] value = new double[1];
            Marshal.Copy(IntPtr.Add(array, HeaderSize), value, 0, 1);
            return value[0];
        }

        private static IntPtr mAllocate(int kind, long count, long dataBytes)
        {
            IntPtr array = Marshal.AllocHGlobal(new IntPtr(HeaderSize + dataBytes));
            Marshal.WriteInt32(array, 0, Magic);
            Marshal.WriteInt32(array, 4, kind);
            Marshal.WriteInt64(array, 8, count);
            return array;
        }

        /// <summary>Checks that the handle is an mxArray of the kind with room for at least minCount elements.</summary>
        private static void mCheck(IntPtr array, int kind, long minCount)
        {
            if (array == IntPtr.Zero)
            {
                throw new ArgumentNullException("array", "mxArray handle is null");
            }
            if (Marshal.ReadInt32(array, 0) != Magic)
            {
                throw new ArgumentException("Not an mxArray handle", "array");
            }
            if (Marshal.ReadInt32(array, 4) != kind)
            {
                throw new ArgumentException(kind == KindDouble ? "mxArray is not a double array" : "mxArray is not a string", "array");
            }
            long count = Marshal.ReadInt64(array, 8);
            if (count < minCount)
            {
                throw new ArgumentException("mxArray holds " + count + " elements, " + minCount + " needed", "array");
            }
        }
    }
}
