/*
 * Checks the option strings of the remote interface without a running program. Key=value strings
 * are parsed into option objects, each option's ToString output is fed back through its Parse, and
 * the Validate checks of a message reply and of mail settings are tried with good and bad values.
 */
using System;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using Xunit;

namespace Tests
{
    public class RemoteApiTests
    {
        [Fact]
        public void ParseAndSetPropertiesConvertsEachKindOfValue()
        {
            ResultOptions options = new ResultOptions();
            // Property names match regardless of case, and spaces around keys, values and commas
            // are dropped, so "testids = 100, 200 " gives TestIds {100, 200}; the trailing
            // semicolon adds no empty pair.
            RemoteAteUtilities.ParseAndSetProperties("testids = 100, 200 ;MaxTrialsPerTest=3;", options);
            Assert.Equal(new[] { 100, 200 }, options.TestIds);
            Assert.Equal(3, options.MaxTrialsPerTest);

            // Enum values are matched without regard to case: "eachtrial" becomes
            // AutoRecoveryType.EachTrial.
            RunOptions run = RunOptions.Parse("AutoRecoverySave = eachtrial; StopRunIfTestAborts = True");
            Assert.Equal(AutoRecoveryType.EachTrial, run.AutoRecoverySave);
            Assert.True(run.StopRunIfTestAborts);

            // A name with no matching property throws rather than being skipped.
            Assert.Throws<ArgumentException>(() => RemoteAteUtilities.ParseAndSetProperties("NoSuchThing=1", options));
        }

        [Fact]
        public void OptionStringsRoundTrip()
        {
            ConnectOptions connect = ConnectOptions.Parse("InstrumentName=scope;InstrumentAddress=lan[127.0.0.1]:inst0");
            ConnectOptions connectAgain = ConnectOptions.Parse(connect.ToString());
            Assert.Equal("scope", connectAgain.InstrumentName);
            Assert.Equal("lan[127.0.0.1]:inst0", connectAgain.InstrumentAddress);

            SendScpiQueryOptions query = SendScpiQueryOptions.Parse("Query=*IDN?;Timeout=500;Instrument=dmm");
            Assert.Equal("*IDN?", query.Query);
            Assert.Equal(500, query.Timeout);

            ActivateLimitSetOptions limits = ActivateLimitSetOptions.Parse("Name=Custom;Type=UserDefined;Path=/tmp/a.lim");
            Assert.Equal(LimitSetType.UserDefined, limits.Type);
            // Comparing the two ToString outputs covers every field that was set, not only the
            // ones asserted.
            Assert.Equal(limits.ToString(), ActivateLimitSetOptions.Parse(limits.ToString()).ToString());

            InfiniiSimOptions sim = InfiniiSimOptions.Parse("State=TwoPort; Bandwidth=2.5E+09");
            Assert.Equal(sim.ToString(), InfiniiSimOptions.Parse(sim.ToString()).ToString());
            // Only fields given in the string count as valid: Bandwidth was given, Span was not.
            Assert.True(sim.BandwidthValid);
            Assert.False(sim.SpanValid);

            EmailInfo email = EmailInfo.Parse("To=a@b.example;From=c@d.example;Server=smtp.example");
            Assert.Equal(email.ToString(), EmailInfo.Parse(email.ToString()).ToString());
        }

        [Fact]
        public void ValidateRejectsBadMessagesAndEmail()
        {
            MessageEventArgs message = new MessageEventArgs();
            message.Buttons = MessageBoxButtons.YesNo;
            message.SuppressionResponse = DialogResult.No;
            // No is one of the YesNo buttons, so this passes; OK is not, so the next Validate
            // throws.
            message.Validate();
            message.SuppressionResponse = DialogResult.OK;
            Assert.Throws<UserMessageResponseErrorException>(() => message.Validate());

            EmailInfo email = EmailInfo.Parse("Server=localhost;From=scope@lab.example;To=me@lab.example");
            email.Validate();
            email.To = "not an address";
            Assert.ThrowsAny<FormatException>(() => email.Validate());
        }
    }
}
