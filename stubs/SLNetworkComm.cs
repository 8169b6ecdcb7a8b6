// Stand-in for METAbolt's SLNetworkComm: the avatar's network layer. Like METAbolt's, it raises its events on the
// UI thread (the thread that made it). Instant messages reach it from the grid through ReceiveInstantMessage.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using OpenMetaverse;

namespace SLNetworkComm
{
    public class SLNetCom
    {
        private readonly GridClient client;
        private readonly SynchronizationContext ui = new WindowsFormsSynchronizationContext();

        public SLNetCom(GridClient client)
        {
            this.client = client;
        }

        public event EventHandler<InstantMessageEventArgs> InstantMessageReceived;
        public event EventHandler<TeleportEventArgs> TeleportStatusChanged;

        // The grid hands on an instant message sent to the avatar.
        public void ReceiveInstantMessage(string message)
        {
            var im = new InstantMessage { Dialog = InstantMessageDialog.MessageFromAgent, Message = message };
            ui.Post(delegate { InstantMessageReceived?.Invoke(this, new InstantMessageEventArgs(im)); }, null);
        }

        // Only a point inside the avatar's own region can be reached. A teleport reports its start and progress at once,
        // and ends a quarter of a second later.
        public void Teleport(string sim, Vector3 position)
        {
            bool inside = sim == client.Network.CurrentSim.Name && position.X >= 0 && position.X < 256 && position.Y >= 0 && position.Y < 256;
            Report(TeleportStatus.Start);
            Report(TeleportStatus.Progress);
            Task.Delay(250).ContinueWith(delegate
            {
                if (inside) client.Self.Place(position);
                Report(inside ? TeleportStatus.Finished : TeleportStatus.Failed);
            });
        }

        private void Report(TeleportStatus status)
        {
            ui.Post(delegate { TeleportStatusChanged?.Invoke(this, new TeleportEventArgs(status)); }, null);
        }
    }
}
