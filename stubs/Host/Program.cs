// Stand-in for the controller service host: hands the module its remote settings and proxy
// settings, then drives it through Init, Start and, once a line is entered or input ends, Stop.
using System;
using Ixvera.Ctlrsvc.AutoLogUpload;

namespace Ixvera.Ctlrsvc.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Host <settings file>");
                return 2;
            }
            SettingsFile settings = new SettingsFile(args[0]);
            Connector.getInstance().setRemMediator(new Rem(settings));
            Connector.getInstance().setCosMediator(new Cos(settings));

            AutoLogUpdateModule module = new AutoLogUpdateModule();
            TimeSpan timeout = TimeSpan.FromSeconds(60);
            bool confirmed = module.RequestInit(timeout) && module.RequestStart(timeout);
            Console.WriteLine(confirmed ? "Module started; enter a line to stop it." : "Module did not confirm its start.");
            if (confirmed)
            {
                Console.ReadLine();
                confirmed = module.RequestStop(timeout);
                Console.WriteLine(confirmed ? "Module stopped." : "Module did not confirm its stop.");
            }

            Connector.getInstance().clearRemMediator();
            Connector.getInstance().clearCosMediator();
            return confirmed ? 0 : 1;
        }
    }
}
