namespace DDR_Val
{
    /// <summary>
    /// What the mode registers set for the checks of Ddr23Validation: the burst length and the number of
    /// banks (DDR3's by default).
    /// </summary>
    public class ModeRegister
    {
        private int mBL = 8;
        private int mBanks = 8;

        public int BL
        {
            get { return mBL; }
            set { mBL = value; }
        }

        public int BANKS
        {
            get { return mBanks; }
            set { mBanks = value; }
        }
    }
}
