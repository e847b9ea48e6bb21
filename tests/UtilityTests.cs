/*
 * Exercises helper classes one per test: WfmFileWriter, MultiAcqWaveform with CSV save and load,
 * ArslParser, PrecisionEngineeringFormatter, FileUtils with the trial comparer, and
 * MatLabJitterFilter. Each test that writes files puts them in its own folder from
 * TestScope.NewFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using RalroTra;
using RalroTra.Utilities;
using Xunit;

namespace Tests
{
    public class UtilityTests
    {
        [Fact]
        public void AWfmFileHasItsHeaderDataAndDataRange()
        {
            string file = Path.Combine(TestScope.NewFolder(), "trend.wfm");
            using (FileStream stream = new FileStream(file, FileMode.Create))
            {
                WfmFileWriter writer = new WfmFileWriter(stream);
                // Data words go from DATA_START_BYTE on; the header is written after them, once
                // MaxPt, increments and units are set.
                writer.SeekToDataStart();
                writer.ClearDataStats();
                foreach (short word in new short[] { -200, 5, 300 })
                {
                    // Each word is passed with its low and high byte: -200 is 0xFF38, giving 0x38
                    // and 0xFF.
                    writer.WriteDataWord(word, (byte)(word & 0xFF), (byte)(word >> 8));
                }
                writer.SetMaxPt(2);
                writer.SetXInc(1e-9);
                writer.SetYInc(1e-3);
                writer.SetYUnits(WfmFileWriter.eBaseUnits.SECOND);
                writer.WriteHeader();
                // ClearDataStats before the words lets MaxWord and MinWord track just these three:
                // 300 and -200.
                Assert.Equal(300, writer.MaxWord);
                Assert.Equal(-200, writer.MinWord);
            }
            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal(0x2B, bytes[0]);
            // Three two-byte words end the file 6 bytes after DATA_START_BYTE; the third, 300,
            // sits at offset +4.
            Assert.Equal(WfmFileWriter.DATA_START_BYTE + 6, bytes.Length);
            Assert.Equal(300, BitConverter.ToInt16(bytes, WfmFileWriter.DATA_START_BYTE + 4));
        }

        [Fact]
        public void AWaveformIsBuiltFromSeveralAcquisitionsAndSavedAndLoadedAsCsv()
        {
            // 400 samples whose sign flips every 50: 0 to 49 positive, 50 to 99 negative and so
            // on, with magnitude 1e-12 per index.
            double[] acquisition = Enumerable.Range(0, 400).Select(i => (i / 50) % 2 == 0 ? 1e-12 * i : -1e-12 * i).ToArray();
            MultiAcqWaveform waveform = new MultiAcqWaveform(300);
            int used = waveform.ProcessAcquisition(acquisition, 0, acquisition.Length - 1);
            // Two passes of the same samples must fill the asked-for 300 points, and the returned
            // counts add up to at least the points built.
            used += waveform.ProcessAcquisition(acquisition, 0, acquisition.Length - 1);
            Assert.True(waveform.ActualSize >= 300);
            Assert.True(used >= waveform.ActualSize);

            string file = Path.Combine(TestScope.NewFolder(), "jitter.csv");
            waveform.OutputToCSVFile(file, 1e-9);
            Assert.Equal(waveform.ActualSize, File.ReadAllLines(file).Length);
            Assert.True(File.Exists(Path.ChangeExtension(file, "txt")));
            MultiAcqWaveform loaded = new MultiAcqWaveform(1);
            loaded.LoadFromCSVFile(file, 1e-9);
            for (int i = 0; i < waveform.ActualSize; i++)
            {
                // Reloading with the same 1e-9 argument must give back each value within 1e-20.
                Assert.InRange(loaded.ResultWaveform[i] - waveform.ResultWaveform[i], -1e-20, 1e-20);
            }

            // An acquisition that crosses zero once holds no whole pulse: none is used, and the waveform waits for more.
            MultiAcqWaveform waiting = new MultiAcqWaveform(300);
            // Mapped to ±1 and cut to 100 samples: 0 to 49 are 1, 50 to 99 are -1. Run on a task
            // with a 10 s wait so a hang fails the test instead of blocking it.
            Task<int> processing = Task.Run(() => waiting.ProcessAcquisition(acquisition.Select(v => v < 0 ? -1.0 : 1.0).Take(100).ToArray(), 0, 99));
            Assert.True(processing.Wait(10000));
            Assert.Equal(0, processing.Result);
        }

        [Fact]
        public void ArslCommandLinesAreParsed()
        {
            ArslParser parser = new ArslParser();
            parser.Parse("SetConfig 'Data Rate' \"2.5 Gb/s\"");
            Assert.Equal("SetConfig", parser.Command);
            // Single and double quotes both keep a parameter's spaces, and the quotes are dropped.
            Assert.Equal(new[] { "Data Rate", "2.5 Gb/s" }, parser.Parameters);
            Assert.False(parser.IsQuery);
            parser.Parse("# StoreMode?");
            Assert.Equal(string.Empty, parser.Command ?? string.Empty);
            parser.Parse("StoreMode?");
            // A trailing ? marks a query and is not part of Command.
            Assert.True(parser.IsQuery);
            Assert.Equal("StoreMode", parser.Command);
            ArslCommandException e = Assert.Throws<ArslCommandException>(() => parser.Parse("OpenProject 'c:\\a.proj"));
            Assert.Equal(ArslParser.MSG_PARAMETER_MISSING_CLOSING_SINGLE_QUOTE, e.Message);
        }

        [Fact]
        public void NumbersAreFormattedInEngineeringAndSiUnitsAndUnformatted()
        {
            PrecisionEngineeringFormatter formatter = new PrecisionEngineeringFormatter();
            // At4 gives 4 significant digits with an SI prefix, M4 gives 4 digits in E form; Trim
            // allows for padding.
            Assert.Equal("12.35m", string.Format(formatter, "{0:At4}", 0.0123456).Trim());
            Assert.Equal("1.500E-009", string.Format(formatter, "{0:M4}", 1.5e-9).Trim());
            Assert.Equal("123456", formatter.Unformat("123.456k"));
            Assert.Equal("nano", PrecisionEngineeringFormatter.GetSiPrefix(-9));
            Assert.Equal(6, PrecisionEngineeringFormatter.GetExponent('M'));
        }

        [Fact]
        public void TextFilesAndTrialOrderingHelpersWork()
        {
            string file = Path.Combine(TestScope.NewFolder(), "raw.txt");
            FileUtils.OverwriteFileWithEnumerable(file, new[] { "1,0,0,1.5", "1,1,0,2.5" });
            FileUtils.AppendLineToFile("2,0,0,3.5", file);
            Assert.Equal(new[] { "1,0,0,1.5", "1,1,0,2.5", "2,0,0,3.5" }, FileUtils.ReadFileIntoList(file));

            List<TestIdTrialNumPair> pairs = new List<TestIdTrialNumPair> {
                new TestIdTrialNumPair(1, 0), new TestIdTrialNumPair(1, 2), new TestIdTrialNumPair(2, 1) };
            // The comparer orders by trial number alone, descending: trials 0, 2, 1 of tests 1, 1,
            // 2 become 2, 1, 0.
            pairs.Sort(new TestIdTrialNumPair.DescendingOrderTrialComparer());
            Assert.Equal(new long[] { 2, 1, 0 }, pairs.Select(p => p.TrialNumZeroBased));
        }

        [Fact]
        public void TheMatlabJitterFilterRemovesLowFrequencyJitter()
        {
            double xInc = 1e-6;
            MultiAcqWaveform record = new MultiAcqWaveform(1);
            string file = Path.Combine(TestScope.NewFolder(), "tie.csv");
            File.WriteAllLines(file, Enumerable.Range(0, 20000).Select(i =>
                (100e-12 * Math.Sin(2 * Math.PI * 1e3 * i * xInc) + 10e-12 * Math.Sin(2 * Math.PI * 1e5 * i * xInc)).ToString("R")));
            record.LoadFromCSVFile(file, 1e-9);
            MatLabJitterFilter.JitterFilterResult result = MatLabJitterFilter.I().Execute(xInc, record, "FILTER_32K_HP", 0, file + ".out");
            // Unfiltered peak to peak is up to 220 ps, the two amplitudes summed on each side;
            // once the larger 1 kHz part is taken out, the filtered value must fall below a third
            // of that.
            Assert.InRange(result.PeakToPeak, 150e-12, 220e-12);
            Assert.True(result.PeakToPeakFiltered < result.PeakToPeak / 3);
            Assert.True(result.AcRmsFiltered < result.AcRms);
        }
    }
}
