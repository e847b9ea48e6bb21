using System;

namespace DDR_Val
{
    /// <summary>
    /// One chunk of a state trace as Ddr23Validation reads it: one array entry per sample, every array
    /// over the same samples.
    /// </summary>
    public class Signal : IDisposable
    {
        public byte[] CK;
        public byte[] CKE;
        public byte[] CSn7_0;
        public byte[] AP;
        public byte[] AB;
        public byte[] RESETn;
        public byte[] BA;
        public byte[] BG;
        public byte[] COMMAND;
        public uint[] A15_0;
        public uint[] CAR;
        public uint[] CAF;
        public double[] TIME;

        /// <summary>Lets go of the chunk's arrays, so that the next chunk's can take their memory.</summary>
        public void Dispose()
        {
            CK = CKE = CSn7_0 = AP = AB = RESETn = BA = BG = COMMAND = null;
            A15_0 = CAR = CAF = null;
            TIME = null;
        }
    }
}
