/*
 * Declares what the Rem mediator must provide for FTP and HTTP uploads: an enabled flag, hostname,
 * path, username, password and frequency for each, plus a list of transferred log entries per
 * protocol that can be read, saved or removed.
 */
using System.Collections.Generic;

namespace Ixvera.Ctlrsvc.AutoLogUpload {
public interface IRem {
      bool GetFtpLoggingUploadEnabledFromRem();
      string GetFtpHostnameFromRem();
      string GetFtpPathFromRem();
      string GetFtpUsernameFromRem();
      string GetFtpPasswordFromRem();
      bool GetHttpLoggingUploadEnabledFromRem();
      string GetHttpHostnameFromRem();
      string GetHttpPathFromRem();
      string GetHttpUsernameFromRem();
      string GetHttpPasswordFromRem();
      int GetAutoLogUploadFtpFrequencyFromRem();
      int GetAutoLogUploadHttpFrequencyFromRem();
      List<string> GetTransferredFtpLogsFromRem();
      List<string> GetTransferredHttpLogsFromRem();
      /// <summary>
      /// Save and Remove take the same string-list form that the matching Get calls return.
      /// </summary>
      void SaveTransferredFtpLogsOnRem(List<string> transferredLogs);
      void SaveTransferredHttpLogsOnRem(List<string> transferredLogs);
      void RemoveTransferredFtpLogsFromRem(List<string> transferredLogsToRemove);
      void RemoveTransferredHttpLogsFromRem(List<string> transferredLogsToRemove);
    }
}
