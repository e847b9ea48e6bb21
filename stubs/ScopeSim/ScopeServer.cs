// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The TCP side: SCPI lines over a socket on 127.0.0.1, like the instrument's port 5025.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ScopeSim
{
    /// <summary>
    /// Serves one simulated scope. Any number of connections, each on its own thread, share the one
    /// instrument; each received line runs as a whole under a lock. Lines end in "\n" ("\r\n" is fine);
    /// an answer is one line ending in "\n" (binary blocks are '#' N length data, then "\n").
    /// </summary>
    public sealed class ScopeServer
    {
        readonly object mLock = new object();
        readonly Instrument mInstrument = new Instrument();
        readonly List<TcpClient> mClients = new List<TcpClient>();
        readonly int mRequestedPort;
        TcpListener mListener;
        Thread mAcceptThread;
        volatile bool mStopping;

        /// <param name="port">TCP port; 0 picks a free one (see Port after Start).</param>
        public ScopeServer(int port)
        {
            mRequestedPort = port;
        }

        /// <summary>The port listened on, after Start.</summary>
        public int Port { get; private set; }

        /// <summary>The *IDN? answer; set it to try other instrument families.</summary>
        public string Idn
        {
            get { lock (mLock) { return mInstrument.Idn; } }
            set { lock (mLock) { mInstrument.Idn = value; } }
        }

        /// <summary>Print each line received and each answer on the console.</summary>
        public bool Log
        {
            get { return mInstrument.Log; }
            set { mInstrument.Log = value; }
        }

        /// <summary>Runs one line on the instrument directly (no socket); returns the answer text without "\n", or null.</summary>
        public string Execute(string line)
        {
            byte[] answer;
            lock (mLock)
            {
                answer = mInstrument.Execute(line);
            }
            return answer == null ? null : Encoding.UTF8.GetString(answer, 0, answer.Length - 1);
        }

        public void Start()
        {
            mStopping = false;
            mListener = new TcpListener(IPAddress.Loopback, mRequestedPort);
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            mAcceptThread = new Thread(AcceptLoop);
            mAcceptThread.IsBackground = true;
            mAcceptThread.Name = "ScopeSim accept";
            mAcceptThread.Start();
        }

        public void Stop()
        {
            mStopping = true;
            if (mListener != null)
            {
                mListener.Stop();
            }
            lock (mClients)
            {
                foreach (TcpClient client in mClients)
                {
                    client.Close();
                }
                mClients.Clear();
            }
            if (mAcceptThread != null)
            {
                mAcceptThread.Join(2000);
            }
        }

        void AcceptLoop()
        {
            while (!mStopping)
            {
                TcpClient client;
                try
                {
                    client = mListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                client.NoDelay = true;
                lock (mClients)
                {
                    mClients.Add(client);
                }
                Thread thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Name = "ScopeSim connection";
                thread.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                MemoryStream line = new MemoryStream();
                byte[] buffer = new byte[65536];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != (byte)'\n')
                        {
                            line.WriteByte(buffer[i]);
                            continue;
                        }
                        string text = Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                        line.SetLength(0);
                        byte[] answer;
                        lock (mLock)
                        {
                            answer = mInstrument.Execute(text);
                        }
                        if (answer != null)
                        {
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The client went away (or Stop closed it).
            }
            finally
            {
                lock (mClients)
                {
                    mClients.Remove(client);
                }
                client.Close();
            }
        }
    }
}
