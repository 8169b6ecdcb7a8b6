// The example host: does METAbolt's part. It starts the DijkstraMove plug-in for one avatar in the stand-in region,
// prints what the plug-in tells the host, and hands each line typed on standard input to the plug-in as an instant
// message to the avatar. The avatar's chat is printed on standard output.
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using DijkstraMove;
using METAbolt;
using METAxCommon;
using OpenMetaverse;

class Program
{
    class Host : IHost
    {
        public void HostStatus(string status)
        {
            Console.WriteLine("Host status: " + status);
        }
    }

    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length != 7)
        {
            Console.Error.WriteLine("usage: Example.exe first last region x y z password");
            return 2;
        }
        var position = new Vector3(float.Parse(args[3], CultureInfo.InvariantCulture), float.Parse(args[4], CultureInfo.InvariantCulture), float.Parse(args[5], CultureInfo.InvariantCulture));
        var instance = new METAboltInstance(new GridClient(args[0], args[1], args[2], position), args[6]);
        new Extension { Host = new Host() }.Process(instance);
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) instance.Netcom.ReceiveInstantMessage(line);
        }) { IsBackground = true }.Start();
        Application.Run(Application.OpenForms[0]);
        return 0;
    }
}
