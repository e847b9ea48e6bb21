/*
 * Checks two basic helpers. InstrumentIdn splits an identification reply into its four
 * comma-separated fields, drops the trailing newline, and marks a reply with fewer fields invalid.
 * Set keeps trimmed strings without duplicates, takes null as an entry of its own, and matches
 * entries whatever their surrounding spaces.
 */
using Agilent.Infiniium.AppFW.Basics;
using Xunit;

namespace Tests
{
    public class BasicsTests
    {
        [Fact]
        public void InstrumentIdnParsesTheFourFields()
        {
            InstrumentIdn idn = new InstrumentIdn("KEYSIGHT TECHNOLOGIES,DSO91304A,MY1234,06.40.00801\n");
            Assert.True(idn.Valid);
            Assert.Equal("DSO91304A", idn.ModelNum);
            Assert.Equal("06.40.00801", idn.SoftwareVersion);
            Assert.Equal("KEYSIGHT TECHNOLOGIES,DSO91304A,MY1234,06.40.00801", idn.ToString());
            Assert.False(new InstrumentIdn("garbage,reply").Valid);
        }

        [Fact]
        public void SetKeepsUniqueTrimmedStrings()
        {
            Set set = new Set();
            Assert.True(set.Add(" CHAN1 "));
            Assert.False(set.Add("CHAN1"));
            Assert.True(set.Add(null));
            Assert.Equal(2, set.Count);
            Assert.Equal("CHAN1", set[0]);
            Assert.True(set.Remove("CHAN1  "));
            Assert.False(set.Contains("CHAN1"));
        }
    }
}
