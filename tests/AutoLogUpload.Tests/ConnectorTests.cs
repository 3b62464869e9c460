using System;
using Ixvera.Ctlrsvc.AutoLogUpload;
using Ixvera.Ctlrsvc.Host;
using Xunit;

namespace Ixvera.Ctlrsvc.AutoLogUpload.Tests
{
    [Collection("Module")]
    public class ConnectorTests
    {
        [Fact]
        public void RemMediatorIsSetGotAndClearedInPairs()
        {
            Connector connector = Connector.getInstance();
            Rem rem = new Rem(new SettingsFile(HostRun.WriteSettings("")));
            Assert.Throws<InvalidOperationException>(() => connector.getRemMediator());
            Assert.Throws<InvalidOperationException>(() => connector.clearRemMediator());

            connector.setRemMediator(rem);
            Assert.Same(rem, connector.getRemMediator());
            Assert.Throws<InvalidOperationException>(() => connector.setRemMediator(rem));

            connector.clearRemMediator();
            Assert.Throws<InvalidOperationException>(() => connector.getRemMediator());
        }

        [Fact]
        public void CosMediatorIsSetGotAndClearedInPairs()
        {
            Connector connector = Connector.getInstance();
            Cos cos = new Cos(new SettingsFile(HostRun.WriteSettings("")));
            Assert.Throws<InvalidOperationException>(() => connector.getCosMediator());
            Assert.Throws<InvalidOperationException>(() => connector.clearCosMediator());

            connector.setCosMediator(cos);
            Assert.Same(cos, connector.getCosMediator());
            Assert.Throws<InvalidOperationException>(() => connector.setCosMediator(cos));

            connector.clearCosMediator();
            Assert.Throws<InvalidOperationException>(() => connector.getCosMediator());
        }
    }
}
