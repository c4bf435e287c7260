/*
 * Hands one DorveviaService to ServiceBase.Run, which runs it under the service control manager.
 */
using System.ServiceProcess;

namespace Lanmerel.Keep.Dorvevia.Service
{
    static class Program
    {
        static void Main()
        {
            var ServicesToRun = new ServiceBase[]
            {
                new DorveviaService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
