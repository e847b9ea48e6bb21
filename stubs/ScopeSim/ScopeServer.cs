// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The TCP side: SCPI lines over a socket on 127.0.0.1, as on the instrument's port 5025.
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
    /// Serves one simulated scope. Any number of connections, each on its own thread, share the one instrument;
    /// each received line runs whole under a lock. Lines end in "\n" ("\r\n" too); an answer is one line ending
    /// in "\n", a binary block ('#', N, N digits of length, the bytes) then "\n".
    /// </summary>
    public sealed class ScopeServer
    {
        readonly object mLock = new object();
        readonly Instrument mInstrument = new Instrument();
        readonly List<TcpClient> mClients = new List<TcpClient>();
        readonly int mRequestedPort;
        TcpListener mListener;
        volatile bool mStopping;

        /// <param name="port">The TCP port; 0 picks a free one (Port tells which after Start).</param>
        public ScopeServer(int port)
        {
            mRequestedPort = port;
        }

        public int Port { get; private set; }

        /// <summary>The *IDN? answer; change it to try other instrument families.</summary>
        public string Idn
        {
            get { lock (mLock) return mInstrument.Idn; }
            set { lock (mLock) mInstrument.Idn = value; }
        }

        /// <summary>Print each line received and each answer on the console.</summary>
        public bool Log
        {
            get { return mInstrument.Log; }
            set { mInstrument.Log = value; }
        }

        /// <summary>Runs one line without a socket; returns the answer without its "\n", or null when there is none.</summary>
        public string Execute(string line)
        {
            byte[] answer;
            lock (mLock)
                answer = mInstrument.Execute(line);
            return answer == null ? null : Encoding.UTF8.GetString(answer, 0, answer.Length - 1);
        }

        public void Start()
        {
            mStopping = false;
            // Bound to loopback only, unlike the instrument, which accepts connections over its
            // network interface.
            mListener = new TcpListener(IPAddress.Loopback, mRequestedPort);
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Stop()
        {
            mStopping = true;
            if (mListener != null)
                mListener.Stop();
            lock (mClients)
            {
                foreach (TcpClient client in mClients)
                    client.Close();
                mClients.Clear();
            }
        }

        void AcceptLoop()
        {
            try
            {
                while (!mStopping)
                {
                    TcpClient client = mListener.AcceptTcpClient();
                    client.NoDelay = true;
                    lock (mClients)
                        mClients.Add(client);
                    Thread thread = new Thread(() => Serve(client));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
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
                            answer = mInstrument.Execute(text);
                        if (answer != null)
                            stream.Write(answer, 0, answer.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The client went away, or Stop closed the connection.
            }
            finally
            {
                lock (mClients)
                    mClients.Remove(client);
                client.Close();
            }
        }
    }
}
