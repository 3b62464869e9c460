// Stand-in for the host framework's module base (Ixvera.IFace.Pri2.Module): the module overrides
// Init, Start and Stop and confirms each; the host asks for a step and waits for its confirmation.
using System;
using System.Threading;

namespace Ixvera.IFace.Pri2
{
    public abstract class Module
    {
        private readonly ManualResetEventSlim _mInitConfirmed = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _mStartConfirmed = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _mStopConfirmed = new ManualResetEventSlim();

        protected abstract void Init();
        protected abstract void Start();
        protected abstract void Stop();

        protected void ConfirmInit() { _mInitConfirmed.Set(); }
        protected void ConfirmStart() { _mStartConfirmed.Set(); }
        protected void ConfirmStop() { _mStopConfirmed.Set(); }

        // The host's side: each asks the module for its step and tells whether the step was
        // confirmed within the time-out.
        public bool RequestInit(TimeSpan timeout) { Init(); return _mInitConfirmed.Wait(timeout); }
        public bool RequestStart(TimeSpan timeout) { Start(); return _mStartConfirmed.Wait(timeout); }
        public bool RequestStop(TimeSpan timeout) { Stop(); return _mStopConfirmed.Wait(timeout); }
    }
}
