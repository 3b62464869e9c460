/*
 * Uploads log files to an FTP server with FtpWebRequest. It first asks the server to create each
 * directory level of the server path. Each file is then stored under a ".temp" name and renamed to
 * its final name. Only files whose transfer and rename both count as successful are returned. The
 * Cancel flag is checked before each file, and Uploading marks the whole pass so the stopper knows
 * whether to wait. A file that fails is logged and left out of the result, so the caller does not
 * record it as transferred.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using Ixvera.Proglibs.Dus;
using System.Linq;

namespace Ixvera.Ctlrsvc.AutoLogUpload
{
    /// <summary>
    /// Ftp client.
    /// </summary>
    public  class FtpClient : UploadClient {

        /// <summary>
        /// Upload the files.
        /// </summary>
        /// <param name="uploadSettings">Upload settings.</param>
        /// <param name="files">Files.</param>
        public override List<string> UploadFiles(Settings uploadSettings, List<string> files)
        {
            FtpSettings settings = (FtpSettings)uploadSettings;
            List<string> uploadedFiles = new List<string>();

            Uploading = true;

            // Backslashes become "//", so "logs\app" turns into "logs//app". The shared settings
            // object is changed in place, but a second pass finds no backslashes, so repeating it
            // changes nothing.
            settings.ServerPath = settings.ServerPath.Replace(@"\", @"//");

            // CheckPath splits on '/' and drops empty pieces, so "logs//app" still yields the
            // levels "logs" and "app".
            if (CheckPath(settings))
            {
                foreach (string file in files)
                {
                    bool uploaded = false;

                    // Cancel is only checked between files, so a file already being sent finishes
                    // first. Clearing Cancel lets the same client start a later pass normally.
                    if (Cancel)
                    {
                        // notify user that the upload was cancelled
                        Dus.Trace2("Upload is cancelled");
                        Cancel = false;
                        Uploading = false;
                        break;
                    }

                    try
                    {
                        string serverUri = settings.Hostname + "/" + settings.ServerPath + "/" + Path.GetFileName(file) + ".temp";
                        Dus.Trace2("Save file to " + serverUri);

                        // Get the object used to communicate with the server.
                        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(serverUri);
                        request.Method = WebRequestMethods.Ftp.UploadFile;
                        // KeepAlive keeps the control connection open for the rename that follows,
                        // and UseBinary sends the bytes unchanged.
                        request.KeepAlive = true;
                        request.UseBinary = true;
                        request.Credentials = new NetworkCredential(settings.Username, settings.Password);

                        // Copy the contents of the file to the request stream.
                        byte[] fileContents = File.ReadAllBytes(file);
                        request.ContentLength = fileContents.Length;
                        Stream requestStream = request.GetRequestStream();
                        requestStream.Write(fileContents, 0, fileContents.Length);
                        requestStream.Close();

                        FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                        // Status 226 (ClosingData) means the data connection closed after a
                        // completed transfer; any other status leaves uploaded false.
                        if (response.StatusCode == FtpStatusCode.ClosingData) {
                            uploaded = true;
                        }
                        response.Close();

                        Dus.Trace2("Upload File Complete, status " + response.StatusDescription);

                        // Rename the file after data transfer is complete.
                        if (RenameFile(serverUri, Path.GetFileName(file), settings) && uploaded)
                        {
                            // RenameFile is evaluated first, so the rename is attempted even when
                            // the transfer status was not 226. The file is still added only when
                            // both checks hold.
                            uploadedFiles.Add(file);
                        }

                    }
                    catch (IOException ex)
                    {
                        Dus.Trace2("Exception during upload: " + ex.Message);
                    }
                    catch (WebException webEx)
                    {
                        // webEx.Response is null when no server reply arrived, such as a
                        // connection failure, so the status is logged only when a response exists.
                        FtpWebResponse failedResponse = (FtpWebResponse)webEx.Response;
                        Dus.Trace2("uploadFiles StatusCode is " + (failedResponse != null ? failedResponse.StatusCode.ToString() : webEx.Message));
                    }
                   }
            }
            else
            {
                Dus.Trace2("Path is not present  " + settings.Hostname + "//" + settings.ServerPath);
            }

            // Reached after a normal end and after a cancelled break, so Uploading is false
            // whenever the method returns.
            Uploading = false;
            return uploadedFiles;
        }

        /// <summary>
        /// Checks the path.
        /// </summary>
        /// <returns><c>true</c>, if path was checked, <c>false</c> otherwise.</returns>
        /// <param name="settings">Settings.</param>
        public bool CheckPath(FtpSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.ServerPath))
            {
                // For example, "logs//app" becomes "logs" and "app", because the empty pieces
                // between the slashes are filtered out.
                IEnumerable<string> splittedPath = settings.ServerPath.Split('/').Where(x => x.Length > 0);
                string updatedPath = "";
                foreach (string path in splittedPath)
                {
                    // Prefixes grow level by level, "//logs" then "//logs//app", so each parent is
                    // requested before its child.
                    updatedPath = updatedPath + "//" + path;
                    // The result is ignored; a directory that already exists fails inside
                    // FtpDirectoryCreate, is logged there, and the loop continues.
                    FtpDirectoryCreate(settings.Hostname + updatedPath, settings.Username, settings.Password);
                }
            }

            // Returns true whatever the directory requests produced.
            return true;
        }

        /// <summary>
        /// Ftps the directory create.
        /// </summary>
        /// <returns><c>true</c>, if directory create was ftped, <c>false</c> otherwise.</returns>
        /// <param name="path">Path.</param>
        /// <param name="ftpUser">Ftp user.</param>
        /// <param name="ftpPassword">Ftp password.</param>
        public bool FtpDirectoryCreate(string path, string ftpUser, string ftpPassword)
        {
            bool directoryExists = false;
            try {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(path);
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                request.Credentials = new NetworkCredential(ftpUser, ftpPassword);
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    // Status 257 (PathnameCreated) is the only reply counted as a new directory.
                    if (response.StatusCode == FtpStatusCode.PathnameCreated)
                    {
                        directoryExists = true;
                        Dus.Trace2("FTP directory created on server: " + path);
                    }
                }
            }
            catch (WebException webEx)
            {
                FtpWebResponse failedResponse = (FtpWebResponse)webEx.Response;
                Dus.Trace2("FtpDirectoryCreate StatusCode is " + (failedResponse != null ? failedResponse.StatusCode.ToString() : webEx.Message));
                // Only a 550 reply (ActionNotTakenFileUnavailable) yields false. Every other
                // failure, including one with no response, yields true.
                if (failedResponse != null && failedResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    directoryExists = false;
                }
                else
                {
                    directoryExists = true;
                }
            }

            return directoryExists;
        }

        /// <summary>
        /// Renames the file.
        /// </summary>
        /// <returns><c>true</c>, if file was renamed, <c>false</c> otherwise.</returns>
        /// <param name="currentFileUri">Current file URI.</param>
        /// <param name="newFilename">New filename.</param>
        /// <param name="settings">Settings.</param>
        public bool RenameFile(string currentFileUri, string newFilename, FtpSettings settings)
        {
            bool status = false;

            try
            {
                Dus.Trace2("Rename file: " + currentFileUri + " ,to filename: " + newFilename);
                // Get the object used to communicate with the server.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(currentFileUri);
                request.Method = WebRequestMethods.Ftp.Rename;
                request.KeepAlive = true;
                // newFilename is already a bare file name, so GetFileName leaves it unchanged and
                // the file stays in the same directory.
                request.RenameTo = Path.GetFileName(newFilename);
                request.Credentials = new NetworkCredential(settings.Username, settings.Password);

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Dus.Trace2("Rename File Complete, status " + response.StatusDescription);

                // Status 250 (FileActionOK) marks a completed rename; any other non-exception
                // reply leaves status false.
                if (response.StatusCode == FtpStatusCode.FileActionOK)
                {
                    status = true;
                }

                response.Close();

            }
            catch (IOException ex)
            {
                Dus.Trace2("Exception during rename: " + ex.Message);
            }
            catch (WebException webEx)
            {
                FtpWebResponse failedResponse = (FtpWebResponse)webEx.Response;
                Dus.Trace2("renameFile StatusCode is " + (failedResponse != null ? failedResponse.StatusCode.ToString() : webEx.Message));
                // A 550 reply is treated as success here, while any other WebException gives
                // false.
                if (failedResponse != null && failedResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    status = true;
                }
                else
                {
                    status = false;
                }
            }
            return status;
        }
    }
}
