namespace Agilent.Logic.Apps.DDR
{
    /// <summary>
    /// The memory types of the set-up tab's DDR type choice, valued as MainModel's DDR type numbers.
    /// </summary>
    public enum eDDR
    {
        kDDR1 = MainModel.DDR1,
        kDDR2 = MainModel.DDR2,
        kDDR3 = MainModel.DDR3,
        kDDRLPDDR1 = MainModel.LPDDR1,
        kDDRLPDDR2 = MainModel.LPDDR2,
        kDDRLPDDR3 = MainModel.LPDDR3,
    }
}
