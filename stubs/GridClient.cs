// Stand-in for libopenmetaverse's GridClient and, behind it, the Second Life region (a game's server): one avatar,
// with a name, in one named region, at a position. The region steps about every 100 ms on a background thread:
// the avatar walks (or runs) toward its autopilot target, or, flying, moves by its movement controls (speeding up while
// one is held and gliding to a stop when it is let go), and each step raises Objects.TerseObjectUpdate.
using System;
using System.Threading;

namespace OpenMetaverse
{
    public class GridClient
    {
        private const int STEP_MS = 100;

        public readonly AgentManager Self;
        public readonly NetworkManager Network;
        public readonly ObjectManager Objects = new ObjectManager();

        /// <summary>
        /// libopenmetaverse's GridClient has a parameterless constructor and reaches a region only
        /// by logging in through Network; this stub instead places the named avatar in the named
        /// region at once and starts its own stepping thread.
        /// </summary>
        public GridClient(string firstName, string lastName, string region, Vector3 position)
        {
            Self = new AgentManager(firstName, lastName, position);
            Network = new NetworkManager(new Simulator(region));
            new Thread(Run) { IsBackground = true }.Start();
        }

        private void Run()
        {
            while (true)
            {
                Thread.Sleep(STEP_MS);
                Self.Step(STEP_MS / 1000f);
                Objects.Update(Network.CurrentSim);
            }
        }
    }

    public class Simulator
    {
        public Simulator(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class NetworkManager
    {
        public NetworkManager(Simulator currentSim)
        {
            CurrentSim = currentSim;
        }

        public Simulator CurrentSim { get; }
    }

    public class ObjectManager
    {
        public event EventHandler<TerseObjectUpdateEventArgs> TerseObjectUpdate;

        internal void Update(Simulator sim)
        {
            TerseObjectUpdate?.Invoke(this, new TerseObjectUpdateEventArgs(sim));
        }
    }

    public class AgentManager
    {
        private const float WALK_SPEED = 3, RUN_SPEED = 6, FLY_SPEED = 6;    // metres a second
        private const float FLY_ACCELERATION = 20;                          // metres a second, a second
        private const float GLIDE = 0.8f;                                   // the share of its flying speed kept at each step without a control
        private readonly object state = new object();
        private Vector3 position, velocity;
        private Vector3? autopilot;
        private float heading_x = 1, heading_y = 0;
        private float forward_speed, up_speed;

        public AgentManager(string firstName, string lastName, Vector3 position)
        {
            FirstName = firstName;
            LastName = lastName;
            this.position = position;
            Movement = new AgentMovement(this);
        }

        public string FirstName { get; }
        public string LastName { get; }
        public AgentMovement Movement { get; }
        public Vector3 SimPosition { get { lock (state) return position; } }
        public Vector3 Velocity { get { lock (state) return velocity; } }

        /// <summary>
        /// libopenmetaverse sends this chat to the region for nearby avatars to hear; this stub
        /// only writes it to standard output.
        /// </summary>
        public void Chat(string message, int channel, ChatType type)
        {
            Console.WriteLine(type + " on channel " + channel + ": " + message);
        }

        public void Fly(bool start)
        {
            Movement.Fly = start;
            Movement.SendUpdate(true);
        }

        /// <summary>
        /// libopenmetaverse turns these region-local coordinates into global ones and asks the
        /// region to move the avatar there; this stub only stores them as the target that Step
        /// walks toward.
        /// </summary>
        public void AutoPilotLocal(int localX, int localY, float z)
        {
            lock (state) autopilot = new Vector3(localX, localY, z);
        }

        public void AutoPilotCancel()
        {
            lock (state) autopilot = null;
        }

        internal void Place(Vector3 at)
        {
            lock (state)
            {
                position = at;
                velocity = new Vector3(0, 0, 0);
                forward_speed = up_speed = 0;
                autopilot = null;
            }
        }

        internal void Face(Vector3 target)
        {
            lock (state)
            {
                float dx = target.X - position.X, dy = target.Y - position.Y;
                float length = (float)Math.Sqrt(dx * dx + dy * dy);
                if (length == 0) return;
                heading_x = dx / length;
                heading_y = dy / length;
            }
        }

        internal void Step(float seconds)
        {
            lock (state)
            {
                float dx = 0, dy = 0, dz = 0;
                if (autopilot.HasValue || !Movement.Fly) forward_speed = up_speed = 0;
                if (autopilot.HasValue)
                {
                    Vector3 target = autopilot.Value;
                    dx = target.X - position.X;
                    dy = target.Y - position.Y;
                    dz = target.Z - position.Z;
                    float distance = Vector3.Distance(position, target);
                    float reach = (Movement.AlwaysRun ? RUN_SPEED : WALK_SPEED) * seconds;
                    if (distance <= reach) autopilot = null;
                    else
                    {
                        dx *= reach / distance;
                        dy *= reach / distance;
                        dz *= reach / distance;
                    }
                }
                else if (Movement.Fly)
                {
                    forward_speed = Glide(forward_speed, (Movement.AtPos ? 1 : 0) - (Movement.AtNeg ? 1 : 0), seconds);
                    up_speed = Glide(up_speed, (Movement.UpPos ? 1 : 0) - (Movement.UpNeg ? 1 : 0), seconds);
                    dx = heading_x * forward_speed * seconds;
                    dy = heading_y * forward_speed * seconds;
                    dz = up_speed * seconds;
                }
                position = new Vector3(position.X + dx, position.Y + dy, position.Z + dz);
                velocity = new Vector3(dx / seconds, dy / seconds, dz / seconds);
            }
        }

        private static float Glide(float speed, int control, float seconds)
        {
            if (control == 0) return speed * GLIDE;
            return Math.Max(-FLY_SPEED, Math.Min(FLY_SPEED, speed + control * FLY_ACCELERATION * seconds));
        }
    }

    public class AgentMovement
    {
        private readonly AgentManager agent;

        internal AgentMovement(AgentManager agent)
        {
            this.agent = agent;
        }

        public bool AtPos { get; set; }
        public bool AtNeg { get; set; }
        public bool UpPos { get; set; }
        public bool UpNeg { get; set; }
        public bool Fly { get; set; }
        public bool AlwaysRun { get; set; }

        public void TurnToward(Vector3 target)
        {
            agent.Face(target);
        }

        // The region reads these controls at each step, so there is nothing to send.
        public void SendUpdate(bool reliable)
        {
        }
    }
}
