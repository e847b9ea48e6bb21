/*
 * Runs a compiled MATLAB jitter filter on one acquired waveform and returns peak-to-peak and AC
 * RMS values, both unfiltered and filtered. One shared instance keeps the native input and output
 * array handles between calls. Execute first makes sure the native library is initialized, then
 * mInitializeData creates or refreshes the inputs, then the native function fills the four
 * outputs, which are checked and copied into a JitterFilterResult. Terminate calls the library's
 * terminate entry point, and a later Execute initializes it again.
 */
using System;
using System.Runtime.InteropServices;
using UtilityMatlabCompilerVer4;

namespace RalroTra
    {
    public class MatLabJitterFilter
        {
        /// <summary>
        /// Input handles are created on the first mInitializeData call and reused afterwards; the
        /// scalar ones are overwritten in place on each call.
        /// </summary>
        private IntPtr mx_InXInc;                //Input Vector mx variables
        private IntPtr mx_InNumActual;           //Input
        private IntPtr mx_InData;                //Input
        private IntPtr mx_InFilterType;          //Input
        private IntPtr mx_InPlotsToGenerate;     //Input
        private IntPtr mx_InFilePath;            //Input

        /// <summary>
        /// Output handles are passed by reference to the native function, which fills them; Execute
        /// treats any handle still zero after the call as a failure.
        /// </summary>
        private IntPtr mx_OutPp;                 //Output
        private IntPtr mx_OutAcRms;              //Output
        private IntPtr mx_OutPpFiltered;         //Output
        private IntPtr mx_OutAcRmsFiltered;      //Output

        /// <summary>
        /// True until the first mInitializeData call creates the input arrays.
        /// </summary>
        private bool mFirstInitializeData;

        //Pinvoke calls to matlab compiled shared library
        [System.Runtime.InteropServices.DllImport("mclmcrrt70.dll")]
        private static extern bool mclInitializeApplication(string options, int count);
        [System.Runtime.InteropServices.DllImport("mclmcrrt70.dll")]
        private static extern void mclTerminateApplication();

        /// <summary>
        /// Outputs come in the order peak-to-peak, peak-to-peak filtered, AC RMS, AC RMS filtered,
        /// and nargout says how many of them are requested.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Agilent.Infiniium.AppFW.ApplyJitterFilter.dll ", EntryPoint = "mlfApplyJitterFilter", SetLastError = false,
            ExactSpelling = false,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void mlfApplyJitterFilter(int nargout, ref IntPtr pOutPp, ref IntPtr pOutPpFiltered, ref IntPtr pOutAcRms, ref IntPtr pOutAcRmsFiltered,
            IntPtr InXInc, IntPtr InData, IntPtr InNumActual, IntPtr InFilterType, IntPtr InPlotsToGenerate, IntPtr InFilePath);


        [System.Runtime.InteropServices.DllImport("Agilent.Infiniium.AppFW.ApplyJitterFilter.dll ", SetLastError = false,
            ExactSpelling = false, EntryPoint = "ApplyJitterFilterInitialize",
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ApplyJitterFilterInitialize();

        [System.Runtime.InteropServices.DllImport("Agilent.Infiniium.AppFW.ApplyJitterFilter.dll ", SetLastError = false, EntryPoint = "ApplyJitterFilterTerminate",
            ExactSpelling = false,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ApplyJitterFilterTerminate();

        //End of pinvoke calls

        public class JitterFilterResult
            {
            private double mPeakToPeak;
            private double mPeakToPeakFiltered;
            private double mAcRms;
            private double mAcRmsFiltered;

            public double PeakToPeak { get { return mPeakToPeak;  } }
            public double PeakToPeakFiltered { get { return mPeakToPeakFiltered; } }
            public double AcRms { get { return mAcRms;  } }
            public double AcRmsFiltered { get { return mAcRmsFiltered; } }

            public JitterFilterResult(double PeakToPeak, double PeakToPeakFiltered, double AcRms, double AcRmsFiltered)
                {
                mPeakToPeak = PeakToPeak;
                mPeakToPeakFiltered = PeakToPeakFiltered;
                mAcRms = AcRms;
                mAcRmsFiltered = AcRmsFiltered;
                }
            }


        /// <summary>
        /// Created when the class is first used; I() returns this same object each time, so every
        /// caller of I() shares its cached handles and initialized state.
        /// </summary>
        private static MatLabJitterFilter msTheInstance = new MatLabJitterFilter();
        public static MatLabJitterFilter I()
            {
            return msTheInstance;
            }

        /// <summary>
        /// Guards the native initialize call so it runs once, even though Execute calls Initialize
        /// every time, until Terminate clears the flag.
        /// </summary>
        private bool bInitialized = false;
        public void Initialize()
            {
            if (!bInitialized)
                {
                ApplyJitterFilterInitialize();
                bInitialized = true;
                }
            }

        /// <summary>
        /// Largest sample count the data array has been allocated for so far.
        /// </summary>
        private int mArraySize = 0;
        /// <summary>
        /// Last strings sent, used to decide when a new string array is needed.
        /// </summary>
        private string mLastFilterType = null;
        private string mLastFilePath = null;
        private void mInitializeData(double nXInc, MultiAcqWaveform maw, string strFilterType, double nPlotsToGenerate, string strFilePath)
            {
            double[] arr = maw.ResultWaveform;

            // The data array is rebuilt only on the first call or when it is too small; for
            // example, after a 1000-sample call, an 800-sample call reuses it and a 1200-sample
            // call reallocates it and raises mArraySize to 1200.
            bool bNeedToReallocateNumbers = mFirstInitializeData || (mArraySize < arr.Length);

            if (mFirstInitializeData)
                {
                mFirstInitializeData = false;

                //We create the strings
                mx_InXInc = MatlabCSharp.double2mxArray_scalarReal(nXInc);
                // On the first call every scalar and string input gets its own array.
                mx_InNumActual = MatlabCSharp.double2mxArray_scalarReal(maw.ActualSize);
                mx_InFilterType = MatlabCSharp.mxCreateString(strFilterType);
                mx_InPlotsToGenerate = MatlabCSharp.double2mxArray_scalarReal(nPlotsToGenerate);
                mx_InFilePath = MatlabCSharp.mxCreateString(strFilePath);
                }

            if (bNeedToReallocateNumbers)
                {
                mx_InData = MatlabCSharp.double2mxArray_vectorRowReal(arr);
                }
            mArraySize = Math.Max(mArraySize, arr.Length);

            // String arrays are not rewritten in place, so a new one is created whenever the value
            // differs from the previous call.
            if (mLastFilterType != strFilterType)
                {
                mx_InFilterType = MatlabCSharp.mxCreateString(strFilterType);
                mLastFilterType = strFilterType;
                }

            if (mLastFilePath != strFilePath)
                {
                mx_InFilePath = MatlabCSharp.mxCreateString(strFilePath);
                mLastFilePath = strFilePath;
                }

            //We write the values to the matrices
            MatlabCSharp.WriteDoubleScalarRealValue(mx_InXInc, nXInc);
            // Scalars are rewritten on every call, so the arrays created on the first call always
            // carry the current values.
            MatlabCSharp.WriteDoubleScalarRealValue(mx_InPlotsToGenerate, nPlotsToGenerate);
            MatlabCSharp.WriteDoubleScalarRealValue(mx_InNumActual, maw.ActualSize);
            // maw.ActualSize is passed as the count of samples written, and the same value reaches
            // the native side through mx_InNumActual, which lets a data array larger than the
            // current waveform be reused.
            MatlabCSharp.WriteDoubleVectorRowRealValues(mx_InData, arr, maw.ActualSize);
            }

        /// <summary>
        /// Clears bInitialized so the next Execute calls the native initializer again.
        /// </summary>
        public void Terminate()
            {
            if (bInitialized)
                {
                ApplyJitterFilterTerminate();
                bInitialized = false;
                }
            }

        /// <summary>
        /// Returns the four measurements for one waveform; nXInc, strFilterType, nPlotsToGenerate
        /// and strFilePath reach the native function only through the cached input arrays.
        /// </summary>
        public JitterFilterResult Execute(double nXInc, MultiAcqWaveform maw, string strFilterType, double nPlotsToGenerate, string strFilePath)
            {
            Initialize();

            double[] arr = maw.ResultWaveform;

            mInitializeData(nXInc, maw, strFilterType, nPlotsToGenerate, strFilePath);

            try
                {
                // Asks for all four outputs; a managed exception raised during the call is
                // rethrown wrapped, with the original kept as the inner exception.
                mlfApplyJitterFilter(4, ref mx_OutPp, ref mx_OutPpFiltered, ref mx_OutAcRms, ref mx_OutAcRmsFiltered, mx_InXInc, mx_InData, mx_InNumActual,
                    mx_InFilterType, mx_InPlotsToGenerate, mx_InFilePath);
                }
            catch (Exception e)
                {
                throw new Exception("Exception occured during mlfApplyjitterFilter() Matlab side", e);
                }

            // Checks run in output order, so only the first missing output is reported.
            if (mx_OutPp == IntPtr.Zero)
                {
                throw new NullReferenceException("mx_OutPp returned null from Matlab");
                }
            else if (mx_OutPpFiltered == IntPtr.Zero)
                {
                throw new NullReferenceException("mx_OutPpFiltered returned null from Matlab");
                }
            else if (mx_OutAcRms == IntPtr.Zero)
                {
                throw new NullReferenceException("mx_OutAcRms returned null from Matlab");
                }
            else if (mx_OutAcRmsFiltered == IntPtr.Zero)
                {
                throw new NullReferenceException("mx_OutAcRmsFiltered returned null from Matlab");
                }

            // Each output is read as a single real scalar.
            double pp = MatlabCSharp.mxArray2double_scalarReal(mx_OutPp);
            double ppFilt = MatlabCSharp.mxArray2double_scalarReal(mx_OutPpFiltered);
            double acrms = MatlabCSharp.mxArray2double_scalarReal(mx_OutAcRms);
            double acrmsFilt = MatlabCSharp.mxArray2double_scalarReal(mx_OutAcRmsFiltered);

            JitterFilterResult res = new JitterFilterResult(pp, ppFilt, acrms, acrmsFilt);
            return res;
            }

        /// <summary>
        /// Starts every handle at zero and marks the next mInitializeData call as the first.
        /// </summary>
        public MatLabJitterFilter()
            {
            mx_InXInc = IntPtr.Zero;
            mx_InNumActual = IntPtr.Zero;
            mx_InData = IntPtr.Zero;
            mx_InFilterType = IntPtr.Zero;
            mx_InPlotsToGenerate = IntPtr.Zero;
            mx_InFilePath = IntPtr.Zero;

            mx_OutPp = IntPtr.Zero;
            mx_OutAcRms = IntPtr.Zero;
            mx_OutPpFiltered = IntPtr.Zero;
            mx_OutAcRmsFiltered = IntPtr.Zero;

            mFirstInitializeData = true;
            }
        }
    }
