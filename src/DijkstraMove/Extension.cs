using METAbolt;
using METAxCommon;

namespace DijkstraMove
{
    public class Extension : IExtension
    {
        // Form1 makes its own Extension and reports through it, so the host METAbolt hands in is kept where every Extension sees it.
        private static IHost g_host;

        public IHost Host
        {
            get { return g_host; }
            set { g_host = value; }
        }

        public void Process(METAboltInstance instance)
        {
            Form1 frm = new Form1(instance);
            frm.Show();
        }
    }
}
