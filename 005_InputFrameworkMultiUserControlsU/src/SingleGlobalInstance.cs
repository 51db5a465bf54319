/*
 * Holds a machine-wide named mutex for the object's lifetime. A second holder blocks until the
 * first is disposed or the timeout passes, in which case the constructor throws TimeoutException.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace InputFramework.MultiUserControls.Utilities
{
    public class SingleGlobalInstance : IDisposable
    {
        private readonly bool _hasHandle;
        private bool _createdNew;
        private Mutex _mutex;

        private void InitMutex(string uniqueId)
        {
            // The Global prefix shares the name across all sessions, and the doubled braces
            // produce Global\{id}.
            string mutexId = string.Format("Global\\{{{0}}}", uniqueId);
            // Grants every account, via the World SID, full control so processes running under
            // other users can open the same mutex.
            var allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);
            _mutex = new Mutex(false, mutexId, out _createdNew, securitySettings);
        }

        public SingleGlobalInstance(int timeOut, string uniqueId = null)
        {
            // Without an id, the executing assembly's GuidAttribute is used, so the assembly must
            // carry one.
            uniqueId = uniqueId ?? ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();
            InitMutex(uniqueId);
            try
            {
                if (timeOut < 0)
                    _hasHandle = _mutex.WaitOne(Timeout.Infinite, false);
                else
                    _hasHandle = _mutex.WaitOne(timeOut, false);

                if (_hasHandle == false)
                    throw new TimeoutException("Timeout waiting for exclusive access on SingleInstance");
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by this thread, so it counts as held.
                _hasHandle = true;
            }
        }

        public void Dispose()
        {
            if (_mutex == null) return;
            // Releases only if the wait succeeded, and must run on the thread that acquired the
            // mutex.
            if (_hasHandle)
                _mutex.ReleaseMutex();
            _mutex.Dispose();
        }
    }
}
