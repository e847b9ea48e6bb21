namespace DDR_Val
{
    /// <summary>
    /// The numbers under which Ddr23Validation files the results of its timing checks: n_TestN is the
    /// framework test N*100, whose limit MainModel.DoPretest reads and whose summary entry is N.
    /// </summary>
    public static class CommandImpl
    {
        public const uint n_Test1 = 100;      // tRAS max
        public const uint n_Test2 = 200;      // tRAS min
        public const uint n_Test3 = 300;      // tRCD
        public const uint n_Test4 = 400;      // tRP
        public const uint n_Test5 = 500;      // tRTP
        public const uint n_Test6 = 600;      // read to write
        public const uint n_Test7 = 700;      // write to precharge
        public const uint n_Test8 = 800;      // write to read
        public const uint n_Test9 = 900;      // tCCD
        public const uint n_Test10 = 1000;    // tRFC
        public const uint n_Test11 = 1100;    // tRRD
        public const uint n_Test12 = 1200;    // tFAW
        public const uint n_Test13 = 1300;    // read/write to a precharged bank
        public const uint n_Test14 = 1400;    // refresh to an active bank
        public const uint n_Test15 = 1500;    // activate to an active bank
        public const uint n_Test16 = 1600;    // tRC
        public const uint n_Test17 = 1700;    // tREFBW
        public const uint n_Test18 = 1800;    // tZQCL (LPDDR2/3)
        public const uint n_Test19 = 1900;    // tZQCS (LPDDR2/3)
        public const uint n_Test20 = 2000;    // tZQINIT
        public const uint n_Test21 = 2100;    // tZQRESET
        public const uint n_Test22 = 2200;    // tMRW
        public const uint n_Test23 = 2300;    // tMRR
        public const uint n_Test24 = 2400;    // refreshes within tREFW
        public const uint n_Test25 = 2500;    // tRFCab
        public const uint n_Test26 = 2600;    // tRFCpb
        public const uint n_Test27 = 2700;    // 9 x tREFI
        public const uint n_Test28 = 2800;    // tZQoper (DDR3/4)
        public const uint n_Test29 = 2900;    // tZQCS (DDR3/4)
        public const uint n_Test30 = 3000;    // tMRD
        public const uint n_Test31 = 3100;    // tMOD
        public const uint n_Test32 = 3200;    // tREFPDEN
        public const uint n_Test33 = 3300;    // tRDPDEN
        public const uint n_Test34 = 3400;    // tWRPDEN
        public const uint n_Test35 = 3500;    // tRPab
        public const uint n_Test36 = 3600;    // tRPpb
        public const uint n_Test37 = 3700;    // tXPR
        public const uint n_Test38 = 3800;    // tXSDLL
        public const uint n_Test39 = 3900;    // tXPDLL
        public const uint n_Test40 = 4000;    // tCKE
        public const uint n_Test41 = 4100;    // tCKESR
        public const uint n_Test42 = 4200;    // tDPD
        public const uint n_Test43 = 4300;    // tXSR
        public const uint n_Test44 = 4400;    // tXP
        public const uint n_Test45 = 4500;    // tCCD_L
        public const uint n_Test46 = 4600;    // tRRD_L
    }
}
