// Stand-in for METAbolt's METAboltInstance: the logged-in avatar's client, its network layer and its settings.
using OpenMetaverse;
using SLNetworkComm;

namespace METAbolt
{
    public class METAboltInstance
    {
        public METAboltInstance(GridClient client, string password)
        {
            Client = client;
            Netcom = new SLNetCom(client);
            Config = new ConfigManager(new Config(password));
        }

        public GridClient Client { get; }
        public SLNetCom Netcom { get; }
        public ConfigManager Config { get; }
    }

    public class ConfigManager
    {
        public ConfigManager(Config config)
        {
            CurrentConfig = config;
        }

        public Config CurrentConfig { get; }
    }

    public class Config
    {
        public Config(string groupManPro)
        {
            GroupManPro = groupManPro;
        }

        // The METAbolt password.
        public string GroupManPro { get; }
    }
}
