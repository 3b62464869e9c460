/*
 * Runs the automatic log uploader inside the module lifecycle. Init constructs it, Start hands it
 * the start request, and Stop passes ConfirmStop as a callback so the uploader decides when
 * stopping is confirmed.
 */
using System;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Pri2;

namespace Ixvera.Ctlrsvc.AutoLogUpload {
    public class AutoLogUpdateModule : Module {
        private AutoLogUpload _mAutoLogUpload;

        protected override void Init() {
            try {
                _mAutoLogUpload = new AutoLogUpload();

            } catch (Exception ex) {
                Dus.FatalException(ex);
            }
            ConfirmInit();
        }

        protected override void Start() {
            try {
                Dus.Trace2("");
                _mAutoLogUpload.onStart();
            } catch (Exception ex) {
                Dus.FatalException(ex);
            }
            ConfirmStart();
        }

        protected override void Stop() {
            try {
                Dus.Trace2("");
                // onStop invokes ConfirmStop at once when no upload is in progress; otherwise it
                // is called only after the cancelled upload pass calls StopCallback.
                _mAutoLogUpload.onStop(ConfirmStop);
            } catch (Exception ex) {
                Dus.FatalException(ex);
            }
        }
    }
}
