// Stand-in for libopenmetaverse (OpenMetaverse): the value types, event arguments and logging that DijkstraMove uses.
using System;

namespace OpenMetaverse
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y);
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y).Length();
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }
    }

    public struct UUID
    {
        private Guid guid;

        /// <summary>
        /// Text that is not a GUID throws here; libopenmetaverse's conversion gives UUID.Zero
        /// instead.
        /// </summary>
        public static explicit operator UUID(string text)
        {
            return new UUID { guid = new Guid(text) };
        }

        public override string ToString()
        {
            return guid.ToString();
        }
    }

    public enum ChatType { Whisper, Normal }

    /// <summary>
    /// StartTyping and StopTyping are 1 and 2 here, but 41 and 42 in libopenmetaverse.
    /// </summary>
    public enum InstantMessageDialog { MessageFromAgent, StartTyping, StopTyping }

    public struct InstantMessage
    {
        public InstantMessageDialog Dialog;
        public string Message;
    }

    public class InstantMessageEventArgs : EventArgs
    {
        public InstantMessageEventArgs(InstantMessage im)
        {
            IM = im;
        }

        public InstantMessage IM { get; }
    }

    public enum TeleportStatus { Start, Progress, Finished, Failed }

    public class TeleportEventArgs : EventArgs
    {
        public TeleportEventArgs(TeleportStatus status)
        {
            Status = status;
        }

        public TeleportStatus Status { get; }
    }

    public class TerseObjectUpdateEventArgs : EventArgs
    {
        public TerseObjectUpdateEventArgs(Simulator simulator)
        {
            Simulator = simulator;
        }

        public Simulator Simulator { get; }
    }

    public static class Helpers
    {
        public enum LogLevel { Error }
    }

    public static class Logger
    {
        /// <summary>
        /// Prints to standard error; libopenmetaverse's Logger writes through log4net instead.
        /// </summary>
        public static void Log(object message, Helpers.LogLevel level)
        {
            Console.Error.WriteLine(level + ": " + message);
        }
    }
}
