/*
 * Runs the server process. Main first ensures only one instance runs by holding a named mutex and
 * a lock on a file beside the assembly. It then opens the WCF host for LprData and loops over
 * MainEngine. Each pass starts the engine and waits for its thread to end; unless Stop was set, it
 * then does database work and a garbage collection before starting again. The loop also ends when
 * remoting is not started, and setting Stop to true asks the engine for a full stop.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Brarenix.Musketeer.Shared.RILShared;
using Wcf_LPRClients;

namespace Brarenix.Musketeer.Server
{
    public sealed class ServerRoot
    {
        /// <summary>
        /// A second process creating the mutex with this same name gets bNewMutex false.
        /// </summary>
        private const string MUTEX_NAME = "Axtrax.NET Server";
        #region Fields
        /*****************************************************************************************/
        #region Private
        private static bool bStop = false;
        /// <summary>
        /// Created once and reused: OpenLprHost only builds a new ServiceHost when none exists yet.
        /// </summary>
        private static ServiceHost host = null;
        private static FileStream fsRunLock;
        /// <summary>
        /// Read only inside this class. When set, a second instance exits without writing to or
        /// waiting on the console.
        /// </summary>
        public static bool IsService { private get; set; }
        /*****************************************************************************************/
        #endregion
        #region Properties
        /*****************************************************************************************/
        #region Public
        /// <summary>
        /// Fires the event in the engine which stops main loop execute.
        /// </summary>
        public static bool Stop
        {
            get { return bStop; }
            set
            {
                // The flag is stored before the stop request, so if that request ends the engine
                // thread, Main already sees bStop true after Join and leaves the loop.
                bStop = value;
                if (bStop)
                {
                    // fires the event in the engine which stops main loop execute.
                    MainEngine.Instance.AddFullStop(null, null);
                }
            }
        }

        /*****************************************************************************************/
        #endregion
        /*****************************************************************************************/
        #endregion
        /*****************************************************************************************/
        #endregion

        /// <summary>
        /// Main loop of the server.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [STAThread]
        public static void Main()
        {
            // Passing true asks for initial ownership; bNewMutex comes back false when a mutex of
            // this name already exists.
            var mtxEngineRun = new Mutex(true, MUTEX_NAME, out bool bNewMutex);
            // Mono's named mutex is seen by this process only: a lock on a file beside the program, by every process.
            bNewMutex = bNewMutex && LockRunFile();

            // Failing either the mutex or the file-lock check means another instance is running.
            if (!bNewMutex)
            {
                // This app has already been loaded.
                if (!IsService)
                {
                    Console.WriteLine("AxTraxNG Server already run");
                    // Waits for console input so the message stays visible.
                    Console.Read();
                }
            }
            else
            {
                // Name the root thread.
                Thread.CurrentThread.Name = "root";
                try
                {
                    OpenLprHost();
                    // Each pass covers one engine lifetime, and the engine is restarted after its
                    // thread finishes unless a stop was requested.
                    while (true)
                    {
                        MainEngine.Instance.IsService = IsService;
                        if (MainEngine.Instance.IsRemotingStarted)
                        {
                            MainEngine.Instance.StartEngine();
                            // Wait till the production engine finish his work because a critical event.
                            MainEngine.Instance.Engine.Join();
                            if (bStop) break;
                            MainEngine.Instance.DoDbWork();
                            GC.Collect();
                        }
                        else
                        {
                            // Without remoting the engine is not started and Main returns.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    RILCommonDebug.ErrorLog(ex);
                }
                finally
                {
                    // Keeps the mutex object reachable until Main ends, so it is not collected
                    // while the server runs.
                    GC.KeepAlive(mtxEngineRun);
                }
            }
        }

        private static bool LockRunFile()
        {
            try
            {
                // The lock file is the assembly path plus .lock, opened with shared access so any
                // process can open it and only the byte-range lock decides who runs.
                fsRunLock = new FileStream(typeof(ServerRoot).Assembly.Location + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                // Locking the first byte throws IOException when another process already holds it,
                // which LockRunFile reports as false.
                fsRunLock.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static void OpenLprHost()
        {
            try
            {
                if (host == null)
                {
                    host = new ServiceHost(typeof(LprData));
                }
                host.Open();
            }
            catch (FaultException faultEx)
            {
                // Any failure aborts the host and logs the error without rethrowing, so Main goes
                // on running the engine without the LPR host.
                host.Abort();
                RILCommonDebug.ErrorLog(faultEx);
            }
            catch (CommunicationException commEx)
            {
                host.Abort();
                RILCommonDebug.ErrorLog(commEx);
            }
            catch (TimeoutException timeoutEx)
            {
                host.Abort();
                RILCommonDebug.ErrorLog(timeoutEx);
            }
            catch (Exception exc)
            {
                if (host != null)
                    host.Abort();
                RILCommonDebug.ErrorLog(exc);
            }
        }
    }
}
