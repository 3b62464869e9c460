using System;
using Ixvera.Ctlrsvc.Host;
using Xunit;

namespace Ixvera.Ctlrsvc.AutoLogUpload.Tests
{
    [Collection("Module")]
    public class ConnectorTests
    {
        [Fact]
        public void MediatorsAreSetGotAndClearedInPairs()
        {
            Connector connector = Connector.getInstance();
            SettingsFile settings = new SettingsFile(HostRun.WriteSettings(""));
            AssertPairingRules<IRem>(new Rem(settings), connector.setRemMediator, connector.getRemMediator, connector.clearRemMediator);
            AssertPairingRules<ICos>(new Cos(settings), connector.setCosMediator, connector.getCosMediator, connector.clearCosMediator);
        }

        /// <summary>
        /// Getting or clearing an empty slot throws. A set stores the very instance that get
        /// returns, and a second set throws rather than replacing it. Clear empties the slot again
        /// for later tests.
        /// </summary>
        private static void AssertPairingRules<T>(T mediator, Action<T> set, Func<T> get, Action clear)
        {
            Assert.Throws<InvalidOperationException>(() => get());
            Assert.Throws<InvalidOperationException>(clear);

            set(mediator);
            Assert.Same(mediator, get());
            Assert.Throws<InvalidOperationException>(() => set(mediator));

            clear();
            Assert.Throws<InvalidOperationException>(() => get());
        }
    }
}
