using System;
using System.IO;
using System.Timers;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Pri2;
using Ixvera.IFace.AO;
using System.Collections.Generic;
using System.Linq;
using Ixvera.IFace.Cosi;

namespace Ixvera.Ctlrsvc.AutoLogUpload
{
    /// <summary>
    /// The AutoLogUpload class Starts and Stops the scheduler.
    /// Based on the scheduled parameter, performs an upload of log files at the scheduled intervals.
    /// </summary>
    public class AutoLogUpload
    {
        Settings _mSettings;
        UploadClient _mClient;

        string LogStore { get; set; }
        bool Running { get; set; }
        bool Enabled { get; set; }
        bool Cancelled { get; set; }
        bool IsFtpUpload { get; set; }
        int UploadIntervalInSeconds { get; set; }

        public Action StopCallback { get; set; }

        readonly IActiveObject _mActiveObject;
        private Timer _mIntervalTimer;

        /// <summary>
        /// Constructor
        /// Instantiates the log search parameters.
        /// </summary>
        public AutoLogUpload()
        {
            Dus.Trace2("");

            _mActiveObject = ActiveObjectFactory.CreateActiveObject();

            LogStore = @"C:\Ixvera\repro\log\logstore";
            IsFtpUpload = false;
        }

        /// <summary>
        /// Start function
        /// Performs the interval scheduling action.
        /// </summary>
        public void onStart()
        {
            // When the active object reports not scheduled, onStart queues itself there and
            // returns; the setup below runs only on a call where IsScheduled is true.
            if (!_mActiveObject.IsScheduled)
            {
                _mActiveObject.Schedule(onStart);
                return;
            }
            IRem iRem = Connector.getInstance().getRemMediator();
            Enabled = iRem.GetFtpLoggingUploadEnabledFromRem() || iRem.GetHttpLoggingUploadEnabledFromRem();
            // Fallback used only when neither FTP nor HTTP is enabled; Enabled is then false and
            // no timer is built, so the value goes unused.
            UploadIntervalInSeconds = 1000;
            // FTP wins when both are enabled; the HTTP branch is skipped and HTTP settings are
            // never read.
            if (iRem.GetFtpLoggingUploadEnabledFromRem())
            {
                FtpSettings ftpSettings = new FtpSettings
                {
                    Hostname = "ftp://" + iRem.GetFtpHostnameFromRem(),
                    ServerPath = iRem.GetFtpPathFromRem()
                };
                _mClient = new FtpClient();
                Dus.Trace2("Path = " + ftpSettings.ServerPath);
                ftpSettings.Username = iRem.GetFtpUsernameFromRem();
                ftpSettings.Password = iRem.GetFtpPasswordFromRem();
                _mSettings = ftpSettings;
                UploadIntervalInSeconds = iRem.GetAutoLogUploadFtpFrequencyFromRem();
            }
            else if (iRem.GetHttpLoggingUploadEnabledFromRem())
            {
                HttpSettings httpSettings = new HttpSettings
                {
                    Hostname = "http://" + iRem.GetHttpHostnameFromRem(),
                    ServerPath = iRem.GetHttpPathFromRem(),
                    Username = iRem.GetHttpUsernameFromRem(),
                    Password = iRem.GetHttpPasswordFromRem()
                };
                _mSettings = httpSettings;
                _mClient = new HttpClient();
                UploadIntervalInSeconds = iRem.GetAutoLogUploadHttpFrequencyFromRem();
            }

            if (Enabled)
            {
                // Frequencies come in seconds and Timer takes milliseconds, e.g. 300 s gives
                // 300000 ms; a value of 0 or less makes the Timer constructor throw. AutoReset is
                // false, so each pass fires the timer once and Upload restarts it, which keeps
                // passes from overlapping.
                _mIntervalTimer = new Timer(UploadIntervalInSeconds * 1000) { AutoReset = false };
                _mIntervalTimer.Elapsed += IntervalTimerFired;
                Running = true;
                // The first pass runs right away instead of one interval after start.
                Upload();
            }
        }

        /// <summary>
        /// Stop function
        /// This is called by the module when it is requested to stop.
        /// Any cancellation of a file upload in progress must be performed through here.
        /// This function stops the scheduled timer.
        /// </summary>
        public void onStop(Action stopCallback)
        {
            // The timer is null when upload was never enabled or onStart never ran.
            if (null != _mIntervalTimer)
            {
                _mIntervalTimer.Stop();
            }

            Running = false;
            // Cancelled is never cleared, so this instance uploads nothing more after a stop.
            Cancelled = true;

            // While a transfer runs, the callback is kept and the client is flagged; the client
            // stops before its next file and Upload then invokes the callback. Otherwise stop
            // completes at once.
            if (_mClient != null && _mClient.Uploading) // if a file upload is in progress then cancel it
            {
                Dus.Trace2("Cancel update");
                StopCallback = stopCallback;
                _mClient.Cancel = true;
            }
            else
            {
                stopCallback();
            }
        }

        /// <summary>
        /// The interval timer was fired so place the Upload function in the scheduler queue.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        void IntervalTimerFired(object source, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the pass is handed to the active
            // object instead of running here.
            _mActiveObject.Schedule(Upload);
        }

        /// <summary>
        /// Determines if there are any files in the folder that haven't been uploaded yet and uploads them to the destination.
        ///
        /// Please see http://stackoverflow.com/questions/16416601/c-sharp-asynchronously-wait-till-x-amount-of-time-has-passed
        /// for discussion on the design of the recursive scheduled upload function.
        /// </summary>
        public void Upload()
        {
            Dus.Trace2("Upload the log files if necessary");

            if (!Enabled) {
                Dus.Trace2("Auto upload is not enabled.");
                return;
            }

            if (!Running) {
                Dus.Trace2("Auto upload is not running.");
                return;
            }

            // Enabled and Running were already checked above, so only Cancelled can still skip the
            // pass here.
            if (!Cancelled && Running && Enabled) {

                List<string> filestoUpload = GetFilesToUpload();
                if (filestoUpload.Count > 0) {
                    UploadFiles(filestoUpload);
                }

                // Drops Rem records of uploaded files that no longer exist in LogStore, so the
                // record only names files still on disk.
                List<string> filestoRemove = GetFilesToRemoveFromRem();
                if (filestoRemove.Count > 0) {
                    // Matching is by exact type; a subclass of either client would match neither
                    // branch.
                    if (_mClient.GetType() == typeof(FtpClient)) {
                        Connector.getInstance().getRemMediator().RemoveTransferredFtpLogsFromRem(filestoRemove);
                    }
                    if (_mClient.GetType() == typeof(HttpClient)) {
                        Connector.getInstance().getRemMediator().RemoveTransferredHttpLogsFromRem(filestoRemove);
                    }
                }
            }

            // Checked after the pass, so a cancel that arrives mid-upload ends the cycle here
            // without restarting the timer.
            if (Cancelled) {
                Dus.Trace2("Uploading logfiles was cancelled.");
                if (StopCallback != null) // a file upload was cancelled so call the callback to notify that it has been cancelled.
                {
                    StopCallback();
                }
                return;
            }

            // The interval counts from the end of a pass: with 300 s and a 40 s pass, passes start
            // 340 s apart.
            _mIntervalTimer.Start();
        }

        /// <summary>
        /// Uploads the filestoUpload to the destination.
        /// </summary>
        /// <param name="filesToUpload"></param>
        public void UploadFiles(List<string> filesToUpload)
        {
            // Only files the client reports as finished are recorded; failed or skipped files stay
            // unrecorded and are tried again next pass.
            List<string> uploadedFiles = _mClient.UploadFiles(_mSettings, filesToUpload);
            foreach (string uploadedFile in uploadedFiles)
            {
                Dus.Trace2("File uploaded: " + uploadedFile);
            }
            if (_mClient.GetType() == typeof(FtpClient)) {
                Connector.getInstance().getRemMediator().SaveTransferredFtpLogsOnRem(uploadedFiles);
            }
            if (_mClient.GetType() == typeof(HttpClient)) {
                Connector.getInstance().getRemMediator().SaveTransferredHttpLogsOnRem(uploadedFiles);
            }
        }

        /// <summary>
        /// Gets the files to upload.
        /// </summary>
        /// <returns>The files to upload.</returns>
        public List<string> GetFilesToUpload()
        {
            List<string> filestoUpload = new List<string>();

            List<string> uploadedFiles = GetUploadedFiles();

            List<string> files = GetFilesOnDisk();
            foreach (string file in files)
            {
                // Records hold the full paths from Directory.GetFiles, and List.Contains compares
                // them exactly, case included.
                if (!uploadedFiles.Contains(file))
                {
                    filestoUpload.Add(file);
                }
            }
            return filestoUpload;
        }

        /// <summary>
        /// Gets the files to remove from rem.
        /// </summary>
        /// <returns>The file to remove from rem.</returns>
        public List<string> GetFilesToRemoveFromRem()
        {
            List<string> filestoDelete = new List<string>();

            List<string> files = GetFilesOnDisk();
            List<string> uploadedFiles = GetUploadedFiles();
            foreach (string uploadedFile in uploadedFiles)
            {
                if (!files.Contains(uploadedFile))
                {
                    filestoDelete.Add(uploadedFile);
                }
            }
            return filestoDelete;
        }

        /// <summary>
        /// Gets the files on disk.
        /// </summary>
        /// <returns>The files on disk.</returns>
        public List<string> GetFilesOnDisk()
        {
            List<string> files = new List<string>();

            try
            {
                // Top-level files only, as full paths; a missing folder raises a
                // DirectoryNotFoundException, which is an IOException, so the result is an empty
                // list.
                files.InsertRange(0, Directory.GetFiles(LogStore));
            }
            catch (IOException ex)
            {
                Dus.Trace2("Failed to get files in logstore directory, exception thrown: " + ex.Message);
            }

            return files;
        }

        /// <summary>
        /// Gets the uploaded files.
        /// </summary>
        /// <returns>The uploaded files.</returns>
        public List<string> GetUploadedFiles()
        {
            // Callers use the result without a null check, so _mClient must be an FtpClient or
            // HttpClient set by onStart.
            if (_mClient.GetType() == typeof(FtpClient))
            {
                return Connector.getInstance().getRemMediator().GetTransferredFtpLogsFromRem();
            }
            if (_mClient.GetType() == typeof(HttpClient))
            {
                return Connector.getInstance().getRemMediator().GetTransferredHttpLogsFromRem();
            }
            return null;
        }
    }
}
