// Stand-in for the host framework's proxy settings interface (Ixvera.IFace.Cosi.IProxySettings).
namespace Ixvera.IFace.Cosi
{
    public interface IProxySettings
    {
        bool IsProxyEnabled();
        string GetProxyName();
        int GetProxyHttpPort();
        bool IsSecuredProxyEnabled();
        string GetSecuredProxyName();
        int GetSecuredProxyPort();
        string GetProxyAuthUser();
        string GetProxyAuthPwd();
        string GetProxyAuthDomain();
    }
}
