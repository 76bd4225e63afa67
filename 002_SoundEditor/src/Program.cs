/*
 * Runs the sound editor window and lets later "-append" launches pass a path into an editor
 * already running. The first "-append" launch holds a named mutex and starts a named-pipe server
 * thread. Later "-append" launches fail to take the mutex, so they send their path down the pipe
 * and exit. Each non-blank line the server receives is appended to the open form. On exit,
 * CloseChannel releases the mutex and sets a stop flag that the server loop checks.
 */
using System;
using System.Windows.Forms;
using System.IO.Pipes;
using System.IO;
using System.Threading;

namespace SoundEditor
{
    class Program
    {
        /// <summary>
        /// The form shown by Application.Run; ReceiveSound calls it from the server thread.
        /// </summary>
        private static SoundHelperForm mpForm = null;
        private static Mutex mpMutex = null;
        private static Thread mpThread = null;
        /// <summary>
        /// Volatile because CloseChannel sets it on the UI thread while the server thread polls it.
        /// </summary>
        private static volatile bool mbStopThread = false;

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string path = "";
            // Only "-append" launches use the mutex and pipe; any other launch opens its own form
            // with an empty path.
            if (args.Length > 0 && args[0] == "-append")
            {
                if (IsFirst())
                {
                    path = args[1];
                    // The form gets no arguments in this branch; the path goes in as a separate
                    // parameter.
                    args = new string[0];
                    mpForm = new SoundHelperForm(args, path);
                    mpThread = new Thread(ServerThread);
                    mpThread.Start();
                }
                else
                {
                    // Sends the path to the running copy, then exits without opening a window. A
                    // send failure, such as no server within 500 ms, is shown before the exit.
                    ClientThread(args[1]);//pipeline傳了path過去後關閉程式
                    CloseChannel();
                    Application.Exit();
                    return;
                }
            }
            else
            {
                mpForm = new SoundHelperForm(args, "");
            }

            Application.ApplicationExit += OnApplicationExit;
            Application.Run(mpForm);            
        }
        
        /// <summary>
        /// Sets the stop flag through CloseChannel, then waits at most 5 ms for the server thread
        /// to finish.
        /// </summary>
        private static void OnApplicationExit(object sender, EventArgs e)
        {
            CloseChannel();
            if (null != mpThread)
            {
                if (mpThread.IsAlive)
                    mpThread.Join(5);
            }
        }

        private static void ReceiveSound(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return;
            mpForm.AppendMainSound(s);
        }

        /// <summary>
        /// Tries to take the named mutex with a 1 ms timeout. On success the mutex stays held in
        /// mpMutex until CloseChannel runs; otherwise the handle is closed and the launch counts as
        /// a second copy.
        /// </summary>
        private static bool IsFirst()
        {
            string name = "SoundEntityHelper";
            mpMutex = new Mutex(false, name);
            if (mpMutex.WaitOne(1, true))
            {
                return true;
            }

            mpMutex.Close();
            mpMutex = null;
            return false;
        }

        public static void ServerThread()
        {
            try
            {
                while (true)
                {
                    // Allows only one server instance at a time; asynchronous mode lets the
                    // connection wait be abandoned when the stop flag is set.
                    using (var namedPipe = new NamedPipeServerStream("SoundEntityHelperPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        mbConnected = false;
                        IAsyncResult connected = namedPipe.BeginWaitForConnection(OnClientConnected, null);
                        // Spins until OnClientConnected sets mbConnected or CloseChannel sets
                        // mbStopThread.
                        while (!mbConnected)
                        {
                            if (mbStopThread)
                            {
                                if (namedPipe.IsConnected)
                                    namedPipe.Disconnect();
                                namedPipe.Close();
                                if (connected.AsyncWaitHandle is ManualResetEvent)
                                {
                                    ((ManualResetEvent)connected.AsyncWaitHandle).Set();
                                    connected.AsyncWaitHandle.WaitOne();
                                }
                                return;
                            }
                        }
                        namedPipe.EndWaitForConnection(connected);
                        string s = "";
                        using (StreamReader sr = new StreamReader(namedPipe))
                        {
                            // Each line received goes to ReceiveSound, which drops blank lines and
                            // appends the rest as sounds. The loop ends when the client closes its
                            // end, and a new pipe instance is then created for the next launch.
                            while ((s = sr.ReadLine()) != null)
                            {
                                ReceiveSound(s);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any pipe error ends the whole server loop, so later launches can no longer hand
                // over paths.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reset to false before each connection wait.
        /// </summary>
        static volatile bool mbConnected = false;
        public static void OnClientConnected(IAsyncResult result)
        {
            // Only raises the flag; EndWaitForConnection is called afterwards on the server
            // thread.
            if (null == result)
                return;
            mbConnected = true;
        }

        public static void ClientThread(string s)
        {
            try
            {
                using (var client = new NamedPipeClientStream("SoundEntityHelperPipe"))
                {
                    // The wait is limited to 500 ms, so a busy or missing server makes this launch
                    // give up and say why.
                    client.Connect(500);
                    using (StreamWriter sw = new StreamWriter(client))
                    {
                        sw.AutoFlush = true;
                        // Sends one line per path; AutoFlush writes it before the pipe is
                        // disposed.
                        sw.WriteLine(s);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Frees the mutex so a later launch can become first, and tells the server loop to stop.
        /// </summary>
        public static void CloseChannel()
        {
			if (mpMutex != null)
			{
				mpMutex.Close();
				mpMutex = null;
			}
			mbStopThread = true;
        }
    }
}
