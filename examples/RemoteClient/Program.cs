using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Advanced;

namespace RemoteClient
{
    /// <summary>
    /// Drives the compliance test program through its remote interface: connects to it, selects tests,
    /// runs them and prints the results as CSV. The program's messages are shown here and answered on
    /// the console (an answer that is not one of the buttons, or no console input, gives the first button).
    /// Usage: RemoteClient [host [test IDs, e.g. 1,2]]; without IDs the tests that can run are selected.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string host = (args.Length > 0) ? args[0] : "localhost";

            // A channel of our own lets the program call back: its messages and events.
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
            formatter.TypeFilterLevel = TypeFilterLevel.Full;
            IDictionary properties = new Hashtable();
            properties["port"] = 0;
            ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), formatter), false);

            IRemoteAte ate = RemoteAteUtilities.GetRemoteAte(host);
            Console.WriteLine("Connected to " + ate.ApplicationName + " " + ate.ApplicationVersion +
                              " (remote interface " + ate.RemoteInterfaceVersion + ")");
            using (AteEventSink sink = RemoteAteUtilities.CreateAteEventSink(ate, null, host))
            {
                sink.SimpleMessageEvent += OnMessage;
                sink.DataInputMessageEvent += OnMessage;

                if (args.Length > 1)
                {
                    ate.SelectedTests = (int[])RemoteAteUtilities.ConvertParameter(args[1], typeof(int[]));
                }
                else
                {
                    List<int> ids = new List<int>();
                    foreach (TestInfo test in (TestInfo[])ate.GetCurrentOptions("TestsInfo"))
                    {
                        ids.Add(test.ID);
                    }
                    ate.SelectedTests = ids.ToArray();
                }
                Console.WriteLine("Running tests " + string.Join(",", Array.ConvertAll(ate.SelectedTests, id => id.ToString())) + "...");
                ate.Run();
                Console.Write(ate.GetResults().CsvResults);
            }
        }

        // A message of the program: shown here, and answered with the button (and data) typed.
        private static void OnMessage(object sender, MessageEventArgs e)
        {
            List<string> buttons = StringUtils.ParseMessageBoxButtonNames(e.Buttons.ToString());
            Console.WriteLine(e.Caption + ": " + e.Message);
            if (e.DataRequired)
            {
                Console.Write("Data: ");
                e.Data = Console.ReadLine() ?? string.Empty;
            }
            Console.Write("[" + string.Join("/", buttons.ToArray()) + "] ");
            string answer = Console.ReadLine();
            string button = buttons.Find(name => string.Equals(name, answer, StringComparison.OrdinalIgnoreCase)) ?? buttons[0];
            e.Response = (DialogResult)Enum.Parse(typeof(DialogResult), button);
            Console.WriteLine(e.Response);
        }
    }
}
