/*
 * Declares the one call the Cos mediator offers: reading the proxy settings.
 */
using Ixvera.IFace.Cosi;

namespace Ixvera.Ctlrsvc.AutoLogUpload {
public interface ICos {

      IProxySettings GetProxySettings();
}
}
