// Stand-in for METAbolt's plug-in interface (METAxCommon): what METAbolt calls on a plug-in and what it hands it.
using METAbolt;

namespace METAxCommon
{
    public interface IHost
    {
        void HostStatus(string status);
    }

    public interface IExtension
    {
        IHost Host { get; set; }
        void Process(METAboltInstance instance);
    }
}
