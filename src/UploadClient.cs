using System.Collections.Generic;

namespace Ixvera.Ctlrsvc.AutoLogUpload
{
    /// <summary>
    /// Upload client.
    /// </summary>
    public abstract class UploadClient
    {

        /// <summary>
        /// Upload the files.
        /// </summary>
        /// <param name="settings">Settings.</param>
        /// <param name="files">Files.</param>
        public abstract List<string> UploadFiles(Settings settings, List<string> files);

        /// <summary>
        /// Gets or sets the cancel.
        /// </summary>
        /// <value>The cancel.</value>
        public bool Cancel { get; set; }

        /// <summary>
        /// Gets or sets the uploading.
        /// </summary>
        /// <value>The uploading.</value>
        public bool Uploading { get; set; }
    }
}
