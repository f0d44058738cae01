// Stand-in for the Deployment Manager's main program, which a release carries and this repo does not hold.
using System;

namespace PELTANIX.VUE.DeploymentManager.Windows.Main
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("PELTANIX.VUE.DeploymentManager.Windows.Main started in " + Environment.CurrentDirectory);
        }
    }
}
