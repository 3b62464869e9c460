// Stand-in for the host's settings service that gives the proxy settings (ICos, IProxySettings),
// read from the settings file.
using Ixvera.Ctlrsvc.AutoLogUpload;
using Ixvera.IFace.Cosi;

namespace Ixvera.Ctlrsvc.Host
{
    public class Cos : ICos, IProxySettings
    {
        private readonly SettingsFile _mSettings;

        public Cos(SettingsFile settings)
        {
            _mSettings = settings;
        }

        public IProxySettings GetProxySettings() { return this; }

        public bool IsProxyEnabled() { return _mSettings.GetBool("ProxyEnabled"); }
        public string GetProxyName() { return _mSettings.Get("ProxyName"); }
        public int GetProxyHttpPort() { return _mSettings.GetInt("ProxyHttpPort"); }
        public bool IsSecuredProxyEnabled() { return _mSettings.GetBool("SecuredProxyEnabled"); }
        public string GetSecuredProxyName() { return _mSettings.Get("SecuredProxyName"); }
        public int GetSecuredProxyPort() { return _mSettings.GetInt("SecuredProxyPort"); }
        public string GetProxyAuthUser() { return _mSettings.Get("ProxyAuthUser"); }
        public string GetProxyAuthPwd() { return _mSettings.Get("ProxyAuthPwd"); }
        public string GetProxyAuthDomain() { return _mSettings.Get("ProxyAuthDomain"); }
    }
}
