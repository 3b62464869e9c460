/*
 * Connection values filled by AutoLogUpload from remote configuration and read by both upload
 * clients.
 */
namespace Ixvera.Ctlrsvc.AutoLogUpload
{
    /// <summary>
    /// Settings.
    /// </summary>
      public class Settings { 
        public string Hostname { get; set; }
        public string ServerPath{ get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
