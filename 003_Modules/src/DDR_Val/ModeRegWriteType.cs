using Agilent.Logic.Apps.DDR;

namespace DDR_Val
{
    /// <summary>
    /// The kinds of LPDDR2/3 mode register command that Ddr23Validation passes to
    /// LPDDR2ModeRegisterInfo.AddModeRegisterCommand: the indices of the commands it keeps.
    /// </summary>
    public static class ModeRegWriteType
    {
        public const int ZQCL = LPDDR2ModeRegisterInfo.LONG_CAL;
        public const int ZQCS = LPDDR2ModeRegisterInfo.SHORT_CAL;
        public const int ZQINIT = LPDDR2ModeRegisterInfo.INIT_CAL;
        public const int ZQRESET = LPDDR2ModeRegisterInfo.RESET_CAL;
        public const int OTHER = LPDDR2ModeRegisterInfo.ANY_MRW;
        public const int TMRR = LPDDR2ModeRegisterInfo.ANY_MRR;
    }
}
