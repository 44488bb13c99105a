/*
 * Wraps a named system mutex so that processes using the same identifier can tell which one holds
 * it. The constructor makes a single attempt to own it. GetMutexOwnage(false) retries for up to
 * WaitSeconds, and IsOwner reports the outcome. Dispose releases and disposes the mutex.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Zennelia.Licensing.Common;

namespace Zennelia.Licensing
{
    internal class LicenceCheckSyncronizer : IDisposable
    {
        private bool _mutexOwner;
        private Mutex _instanceMutex;
        private readonly string _identifier;
        /// <summary>
        /// Retry window for GetMutexOwnage(false); with 50 ms between attempts this is roughly 100
        /// tries.
        /// </summary>
        internal const int WaitSeconds = 5;

        internal LicenceCheckSyncronizer(string identifier)
        {
            this._identifier = identifier;
            GetMutexOwnage();
        }
        
        internal void GetMutexOwnage(bool init = true)
        {
            Common.Logging.Log(LogType.Debug, "GetMutexOwnage Called from procid: " + Process.GetCurrentProcess().Id);

            // Already owned, so nothing is re-created.
            if (this._instanceMutex != null && this._mutexOwner) { return; }
            
            if (!init)
            {
                var startTime = DateTime.Now;
                var endTime = startTime.AddSeconds(WaitSeconds);
                while (!this._mutexOwner && (DateTime.Now < endTime))
                {

                    // createdNew is true, and the thread owns the mutex, only when this call
                    // creates it. If another process holds the name, the result is false.
                    this._instanceMutex = new Mutex(true, this._identifier, out this._mutexOwner);

                    if (!this._mutexOwner)
                    {
                        // Releasing a mutex that is not owned throws ApplicationException, which
                        // ReleaseMutex swallows.
                        this.ReleaseMutex();
                    }

                    Thread.Sleep(50);
                }

                if (this._mutexOwner)
                {
                    Common.Logging.Log(LogType.Debug, "BINGO");

                }
                else
                {
                    Common.Logging.Log(LogType.Debug, "Coulnd't get Mutex owned in time. Most likely the program just got closed manually and we have no multiple process closing.");
                    Common.Logging.Log(LogType.Debug, "Called from procid: " + Process.GetCurrentProcess().Id);
                }
            }
            else
            {
                this._instanceMutex = new Mutex(true, this._identifier, out this._mutexOwner);
                
                if (!this._mutexOwner)
                {
                    this.ReleaseMutex();
                }
            }
            
            Common.Logging.Log(LogType.Debug, "MutexOwner: " + this._mutexOwner);
        }

        [SuppressMessage("ReSharper", "CatchAllClause")]
        private void ReleaseMutex()
        {
            if (this._instanceMutex == null) { return; }
            try
            {
                this._instanceMutex.ReleaseMutex();
                this._instanceMutex.Dispose();
            }
            catch (ApplicationException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Common.Logging.Log(LogType.Warn, ex.ToString());
            }
        }

        internal bool IsOwner()
        {
            return this._mutexOwner;
        }

        [SuppressMessage("ReSharper", "CatchAllClause")]
        public void Dispose()
        {
            // Ownership belongs to a thread. Releasing without owning it throws
            // ApplicationException, which is ignored here.
            if (this._instanceMutex == null) { return; }
            try
            {
                this._instanceMutex.ReleaseMutex();
                this._instanceMutex.Dispose();
            }
            catch (ApplicationException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Common.Logging.Log(LogType.Warn, ex.ToString());
            }
        }
    }
}
