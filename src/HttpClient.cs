/*
 * Uploads log files to an HTTP server with WebDAV-style requests. MKCOL creates each level of the
 * server path, PUT stores each file under a ".temp" name, and MOVE gives it its final name without
 * overwriting. Every request uses the proxy from getWebProxy when one is configured. A file is
 * returned only when the PUT answered with an empty body and the MOVE raised no WebException.
 * Cancel and Uploading work as in the FTP client: Cancel is checked between files, and Uploading
 * spans the whole pass.
 */
using System;
using System.IO;
using System.Net;
using Ixvera.Proglibs.Dus;
using System.Collections.Generic;
using System.Linq;
using Ixvera.IFace.Cosi;

namespace Ixvera.Ctlrsvc.AutoLogUpload
{
    /// <summary>
    /// Http client.
    /// </summary>
    public  class HttpClient : UploadClient {

        /// <summary>
        /// Upload the files.
        /// </summary>
        /// <param name="uploadSettings">Upload settings.</param>
        /// <param name="files">Files.</param>
        public override List<string> UploadFiles(Settings uploadSettings, List<string> files) {

            HttpSettings settings = (HttpSettings)uploadSettings;
            Uploading = true;
            Dus.Trace2("Server path: " + settings.ServerPath);
            List<string> uploadedFiles = new List<string>();

            if (CheckPath(settings))
            {
                foreach (string file in files)
                {
                    // The initial value is always replaced by the response check before it is
                    // read.
                    bool isUploadSuccess = true;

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
                        using (WebClient client = new WebClient())
                        {
                            string serverUri = settings.Hostname + "/" + settings.ServerPath + "/" + Path.GetFileName(file) + ".temp";

                            client.Credentials = new NetworkCredential(settings.Username, settings.Password);

                            // The proxy is looked up again for every file, so a proxy settings
                            // change takes effect partway through a pass.
                            IWebProxy proxy = getWebProxy();
                            if (proxy != null) {
                                client.Proxy = proxy;
                            }

                            Dus.Trace2("Upload file: " + file + " to host: " + serverUri);
                            byte[] uploadRespone = client.UploadFile(serverUri, "PUT", file);
                            String response = System.Text.Encoding.ASCII.GetString(uploadRespone);
                            Dus.Trace2("Response Received :[" + response + "]");

                            // An empty response body counts as success. Any returned text, such as
                            // an error page served with a success status, marks the upload failed.
                            // Error statuses raise WebException instead.
                            if (string.IsNullOrEmpty(response))
                            {
                                isUploadSuccess = true;
                            }
                            else
                            {
                                isUploadSuccess = false;
                            }

                            // The final address is a full absolute URI, because it is sent as the
                            // MOVE Destination header.
                            String moveURI = settings.Hostname + "/" + settings.ServerPath + "/" + Path.GetFileName(file);
                            // Short-circuit evaluation means MOVE is only sent after a successful
                            // PUT.
                            if (isUploadSuccess && RenameFile(serverUri, moveURI, settings))
                            {
                                uploadedFiles.Add(file);
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        Dus.Trace2("Exception during upload: " + ex.Message);
                    }
                    catch (WebException webEx)
                    {
                        // Response is null when no reply arrived, so the message text is logged
                        // instead of a status.
                        HttpWebResponse failedResponse = (HttpWebResponse)webEx.Response;
                        Dus.Trace2("uploadFiles StatusCode is " + (failedResponse != null ? failedResponse.StatusCode.ToString() : webEx.Message));
                    }
                }
            }

            Uploading = false;
            return uploadedFiles;
        }

        /// <summary>
        /// Checks the path.
        /// </summary>
        /// <returns><c>true</c>, if path was checked, <c>false</c> otherwise.</returns>
        /// <param name="settings">Settings.</param>
        public bool CheckPath(HttpSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.ServerPath))
            {
                IEnumerable<string> splittedPath = settings.ServerPath.Split('/').Where(x => x.Length > 0);
                string updatedPath = "";
                foreach (string path in splittedPath)
                {
                    updatedPath = updatedPath + "/" + path;
                    // The result is ignored, so a failed or already existing level does not stop
                    // the later levels or the upload.
                    HttpDirectoryCreate(settings.Hostname + updatedPath, settings.Username, settings.Password);
                }
            }
            return true;
        }

        /// <summary>
        /// Https the directory create.
        /// </summary>
        /// <returns><c>true</c>, if directory create was https'd, <c>false</c> otherwise.</returns>
        /// <param name="path">Path.</param>
        /// <param name="httpUser">Http user.</param>
        /// <param name="httpPassword">Http password.</param>
        public bool HttpDirectoryCreate(string path, string httpUser, string httpPassword)
        {
            bool directoryExists = false;
            try {
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(path);
                request.Credentials = new NetworkCredential(httpUser, httpPassword);
                request.Method = "MKCOL";
                IWebProxy proxy = getWebProxy();
                if (proxy != null) {
                    request.Proxy = proxy;
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Dus.Trace2("Response : " + response.StatusCode);
                // Only 201 Created gives true. An error status raises WebException and leaves
                // false.
                if (response.StatusCode == HttpStatusCode.Created)
                {
                    directoryExists = true;
                }
                response.Close();
            }
            catch (WebException webEx)
            {
                HttpWebResponse failedResponse = (HttpWebResponse)webEx.Response;
                Dus.Trace2("HttpDirectoryCreate StatusCode is: " + (failedResponse != null ? failedResponse.StatusCode.ToString() : webEx.Message));
                // The error response is closed so its connection is released; it is null when no
                // reply arrived.
                failedResponse?.Close();
            }

            return directoryExists;
        }

        private IWebProxy getWebProxy() {
            IProxySettings proxySettings = Connector.getInstance().getCosMediator().GetProxySettings();
            WebProxy proxy = null;
            if (proxySettings != null)
            {
                // The secured proxy takes precedence over the plain one. Both use the same
                // authentication user, password and domain.
                if (proxySettings.IsSecuredProxyEnabled())
                {
                    proxy = new WebProxy("https://" + proxySettings.GetSecuredProxyName() + ":" + proxySettings.GetSecuredProxyPort())
                    {
                        Credentials = new NetworkCredential(proxySettings.GetProxyAuthUser(), proxySettings.GetProxyAuthPwd(), proxySettings.GetProxyAuthDomain())
                    };
                }
                else if (proxySettings.IsProxyEnabled())
                {
                    proxy = new WebProxy("http://" + proxySettings.GetProxyName() + ":" + proxySettings.GetProxyHttpPort())
                    {
                        Credentials = new NetworkCredential(proxySettings.GetProxyAuthUser(), proxySettings.GetProxyAuthPwd(), proxySettings.GetProxyAuthDomain())
                    };
                }
            }
            // Returns null when there are no settings or neither proxy is enabled, and callers
            // then leave the request's default proxy in place.
            return proxy;
        }

        /// <summary>
        /// Renames the file.
        /// </summary>
        /// <returns><c>true</c>, if file was renamed, <c>false</c> otherwise.</returns>
        /// <param name="currentFileUri">Current file URI.</param>
        /// <param name="newFilename">New filename.</param>
        /// <param name="settings">Settings.</param>
        public bool RenameFile(string currentFileUri, string newFilename, HttpSettings settings)
        {
            bool status = false;

            try
            {
                Dus.Trace2("Move file: " + currentFileUri + ", to : " + newFilename);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(currentFileUri);
                request.Credentials = new NetworkCredential(settings.Username, settings.Password);
                request.Method = "MOVE";
                // Overwrite "F" asks the server not to replace an existing target. If the final
                // name is already present, the MOVE fails and the file stays out of the result.
                request.Headers.Add("Destination", newFilename);
                request.Headers.Add("Overwrite", "F");
                IWebProxy proxy = getWebProxy();
                if (proxy != null) {
                    request.Proxy = proxy;
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Dus.Trace2("Response : " + response.StatusCode);
                response.Close();

                // Any response that does not raise WebException counts as a completed move,
                // whatever its status code.
                status = true;

            }
            catch (WebException webEx)
            {
                HttpWebResponse failedResponse = (HttpWebResponse)webEx.Response;
                Dus.Trace2("renameFile StatusCode is " + (failedResponse != null ? failedResponse.StatusCode.ToString() : webEx.Message));
                status = false;
            }
            return status;
        }
    }
}
