using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using METAbolt;
using OpenMetaverse;
using SLNetworkComm;
using System.IO;
using System.Text.RegularExpressions;
using MD5library;

namespace DijkstraMove
{
    public partial class Form1 : Form
    {
        // A couple of consts added to make the code easier to understand.
        private const byte NEXTHOP_NONE = 0;                // 0 should be unused, since vertices are 1-indexed.
        private const byte DIJKSTRA_TP_RETRY_COUNT = 3;     // We try "n" times to do a tp to our next vertex after an edge transit is done.
        private const byte VERTEX_NONE = 0;          // 0 should be unused, since vertices are 1-indexed.
        private const string DIJKSTRA_FOLDER = @"\METAbolt\DijkstraMove\";
        private const string DIJKSTRA_CMDID = "ned49b54-325d-123a-x33m";    // The official name of this baby, plus a flag, so anything sent as an IM just for DijkstraMove can't happen by accident.
        /// <summary>
        /// A vertex whose distance stays at this value counts as unreachable, so every real path
        /// cost must stay below it.
        /// </summary>
        private const double DIJKSTRA_INFINITY = 9999999;                   // "Infinity" just has to be > 0, this is what I chose, this is 9999999.
        private const string DIJKSTRA_RETURN_DELIMETER = "RETCODE";         // This is the character sequence returned by load_region_information_file and parsed back out by load_and_run_dijkstra.
        private const string DIJKSTRA_NULL_REGION = "***NULL REGION***";    // Special name of our special empty region information.
        private const string DIJKSTRA_TRANSIT_COMMAND = "TRANSIT";  // The command that is used in the command-list to define a transit.

        private const byte BOUNDING_AREA_NONE = 0;      // These three consts indicate what type of bounding area is found.
        private const byte BOUNDING_AREA_BOX = 1;
        private const byte BOUNDING_AREA_CYLINDER = 2;
        private const byte BOUNDING_AREA_TRIANGLE = 3;

        private const byte TRANSIT_TYPE_NONE = 0;
        private const byte TRANSIT_TYPE_WALK = 1;
        private const byte TRANSIT_TYPE_RUN = 2;
        private const byte TRANSIT_TYPE_FLY_CITY = 3;
        private const byte TRANSIT_TYPE_FLY_FIELD = 4;
        private const byte TRANSIT_TYPE_FLY_CITY_THEN_HOVER = 5;
        private const byte TRANSIT_TYPE_FLY_FIELD_THEN_HOVER = 6;
        private const byte TRANSIT_TYPE_TELEPORT = 7;

        private const double EDGE_COST_NOT_SET = -1;    // "-1" means the edge is not set up with a cost yet.
        private const int BOUNDING_AREA_BACKGROUND = -1; // "-1" means there's no bounding area assignment (In Dijkstra Region Info)
        private const int PUBLIC_CHANNEL = 0;   // chat channel for chatting into the world where everybody can see it.
        private const int NEXT_MOVE_TIMER_INTERVAL = 100;
        private const int INITIAL_LOADFILES_TIMER_INTERVAL = 10000;
        private const int EDGE_TRANSIT_TIMER_INTERVAL = 60000; // 60 seconds
        private const int EDGE_TRANSIT_TIMER_INTERVAL_FOR_TELEPORT = 100; // Give the simulator 100 milliseconds to finish TP. We won't hang around and wait.
        private const int SPEAK_OUT_PAUSE_TIME_MS = 1000;

        private METAboltInstance g_instance;
        private Extension g_ext = new Extension();
        private bool g_command_in_progress;
        private bool g_is_flight_tracking;
        private bool g_is_flying;
        private bool g_is_ground_tracking;
        private byte g_current_transit_type;
        private double g_last_horizontal_flight_distance;
        private double g_starting_vertical_flight_distance;
        private double g_current_leg_distance;

        /// <summary>
        /// 0-based row in lvDijkstraMove. A value at or past the row count means the move is
        /// finished.
        /// </summary>
        private int g_dijkstra_move_line;       // Within the current move command. the move command is the list of things to do to get from point A to B.        
        private int g_dijkstra_progress_channel;     // The chat channel to report progress back to the caller about.
        private OpenMetaverse.UUID g_dijkstra_progress_reply_key;     // The UUID - variable that client has specified as the unique UUID to send with each "hello, world of status" message back to the client.
        /// <summary>
        /// Counts failed teleports on the current row. It is reset on arrival or when the move is
        /// given up.
        /// </summary>
        private byte g_tp_retry_count;          // How many tries we've made to do a tp to the next vertex.
        private string g_active_command = "";   // Name of the command being issued (it will be either from the transit list, or DIJKSTRA_TRANSIT_COMMAND,
        private Vector2 g_current_start_position2d = new Vector2(0, 0);    // Vector2 is a typical 2-D data type.
        private Vector2 g_current_dest_position2d = new Vector2(0, 0);
        private Vector2 g_temp_v2 = new Vector2(0, 0);                     // Work area that eliminates repeated new-ing all over the place
        private Vector3 g_current_dest_position3d = new Vector3(0, 0, 0);  // Vector3 is a typical 3-D data type.
        private Vector3 g_current_start_position3d = new Vector3(0, 0, 0);
        private Vector3 g_zero_vector;          // Same place as Vector3.Zero, but writable so we can use it as a template.
        private bool g_final_turn;              // Indicates whether we're to do a final-turn-toward-at-end thing.
        private Vector3 g_final_turn_vector;    // The vector for the final turn toward.
        private Vector3 g_temp_v3 = new Vector3(0,0,0);             // More work area that eliminates repeated new-ing all over the place

        /// <summary>
        /// The null region is always the last entry. Loaded regions go in front of it, and each
        /// region name appears at most once.
        /// </summary>
        private LinkedList<Dijkstra_Region_Info> g_regions_dijkstra_info = new LinkedList<Dijkstra_Region_Info>();
              // A linked list. We'll get new'ed once, when we instantiate our form. Therafter, we just link new data structures into the list, or unlink old ones from the list.
         // We prefer a linked list to an array, because we never "lose" stuff stored in here, due to array-resizing.
        private Dijkstra_Region_Info g_empty_dijkstrainfo = new Dijkstra_Region_Info(DIJKSTRA_NULL_REGION, 2); 
              // An empty, initialized Dijkstra_Region_Info, which is what we should always find at the end of the list. This will also be the current_dijkstrainfo when nothing else is available yet.
        private Dijkstra_Region_Info g_current_region_dijkstra_info;
              // A pointer into the linked list, indicating which region we're in.
        
        struct Next_Hop
        {
            public byte nexthop;       // Next to visit to get to a specified node (index is final "goal" vertex) - 0 means don't know yet at all.
            public byte transit_type;  // Transit type to get from *US* to the nexthop vertex.
        }

        struct Edge_Info
        {
            public double cost;        // -->IF COST==0, NO EDGE. Negative costs are unacceptible!<--
            public byte transit_type;  // How we'd get from US to the destination along this edge.
        }
        struct Bounding_Area
        {
            public byte type;            // What kind of bounding area we've got.
            public Vector3 v1;           // 1st vector for a bounding area - guts dependent on type.
            public Vector3 v2;           // 2nd vector for a bounding area - guts dependent on type.
            public Vector3 v3;           // 3rd vector for a bounding area - guts dependent on type.
            public double area;          // Precomputed area or volume of each bounding area for smallest-bounding-area-containing-the-point computation purposes.
        }

        /// <summary>
        /// This is a value type. Assigning it to g_current_region_dijkstra_info, adding it to the
        /// list or reading it in a foreach copies the fields, but the arrays inside are shared by
        /// all the copies. Index 0 of every per-vertex array is unused, so vertex_count is one more
        /// than the number of vertices. Example: nexthops for 254 vertices has 255 × 255 two-byte
        /// entries, about 130 KB per region.
        /// </summary>
        struct Dijkstra_Region_Info
          // This is region-visit-specific. When you visit a new region, you change this structure out for the next one (pointer explanation in g_current_dijkstrainfo)
         // We're going to hate ourselves for doing this some day. We're doing static allocation here, because we want to go real fast, and computer memory is cheap nowadays.
        {
            public string region_name;
            public byte vertex_count;               // What vertex index is "already too high".
            public Next_Hop[,] nexthops;            // nexthops are indexed by [source, goal], so each vertex has its own SPF tree.
            public Vector3[] vertices;              // This is a dynamic allocation, however. Hate it! Arg... It's a vector, but is enumerated at runtime...
            public Edge_Info[,] edge_infos;         // 2-D structure that holds cost-of-using-this-edge and how-you'd-get-from-here-to-there.
            public Bounding_Area[] bounding_areas;  // dynamic allocated, at runtime.
            public int[] vertex_to_bounding_area_map; // Mapping that shows, for each vertex, which bounding area it's the closest to. BOUNDING_AREA_BACKGROUND (-1) means it's unset.
            public int bounding_area_count;         // the number of bounding areas that are set (up to 255)

            public Dijkstra_Region_Info(string incoming_region_name, byte num_vertices)
            {
                region_name = incoming_region_name;
                // num_vertices is a byte, so 255 would give 256 and Convert.ToByte would throw
                // OverflowException. The loader caps VERTEXCOUNT at 254, which keeps this at 255
                // or less.
                vertex_count = Convert.ToByte(num_vertices + 1);   // Because index 0 is NOT USED, but shows up in computation.
                vertices = new Vector3[vertex_count];
                vertex_to_bounding_area_map = new int[vertex_count];
                nexthops = new Next_Hop[vertex_count, vertex_count];
                edge_infos = new Edge_Info[vertex_count, vertex_count];
                bounding_area_count = 0;
                bounding_areas = null;  // initialized at its first resize by vertex-to-bounding-area mapping function.
                for (int i = 0; i < vertex_count; i++)          // For readable code, get in the habit of seeing "VERTEX_NONE" instead of "0" in the code below.
                {
                    vertices[i].X = vertices[i].Y = vertices[i].Z = 0;         // Ready, but set...
                    vertex_to_bounding_area_map[i] = BOUNDING_AREA_BACKGROUND; // Ready, but set...
                    // Column 0 is skipped and keeps the default cost 0. compute_one_spf_tree reads
                    // that as no edge, the same as EDGE_COST_NOT_SET.
                    for (int j = VERTEX_NONE + 1; j < vertex_count; j++)
                    {
                        nexthops[i, j].nexthop = NEXTHOP_NONE;     // Uh, ready, but not set... set...
                        nexthops[i, j].transit_type = TRANSIT_TYPE_NONE;
                        edge_infos[i, j].cost = EDGE_COST_NOT_SET;
                        edge_infos[i, j].transit_type = TRANSIT_TYPE_NONE;
                    }
                }
            }
        }
        public Form1(METAboltInstance instance)
        {
            g_zero_vector = new Vector3(0, 0, 0);
            // Added first, so everything loaded later goes in front of it and it stays last.
            g_regions_dijkstra_info.AddFirst(g_empty_dijkstrainfo);    // Put the empty, initialized Dijkstra_Region_Info into the list as the final thing in the list.
            // First() copies the struct out; the arrays stay shared with the list entry.
            g_current_region_dijkstra_info = g_regions_dijkstra_info.First();    // Initialize ourselves pointing to the empty one.

            g_instance = instance;
            g_dijkstra_progress_channel = PUBLIC_CHANNEL;        // We start "healthy" enough to talk back on the public channel, I suppose.
            g_active_command = "";
            g_current_dest_position3d = new Vector3(0, 0, 0);    // Initialize our destination movement target (3D) to  target.
            g_current_start_position3d = new Vector3(0, 0, 0);    // Same thing...
            g_current_dest_position2d = new Vector2(0, 0);       // Initialize our destination movement target (2D) to same target.
            g_current_start_position2d = new Vector2(0, 0);       // Same thing...
            g_temp_v3 = new Vector3(0, 0, 0);    
            g_temp_v2 = new Vector2(0, 0);   
            g_dijkstra_move_line = VERTEX_NONE;                 // Just spin up a new movement of the next "to be moved to" vertex.
            g_tp_retry_count = 0;                              // Clear tp retry counter to zero since no search has happened yet.
            g_is_flying = g_is_flight_tracking = g_is_ground_tracking = g_command_in_progress = false;    // Initialize state variables
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            if (g_ext.Host != null) g_ext.Host.HostStatus("DijkstraMove");

            // Example: the 404-pixel list leaves 404 − 130 = 274 pixels for the Parameter column.
            lvDijkstraMove.Columns[1].Width = lvDijkstraMove.Width - 130;
            next_move_timer.Enabled = false;
            next_move_timer.Interval = NEXT_MOVE_TIMER_INTERVAL;
              // Interval timer helps out to skip the border crossing issue and basenames problem when we cross a region border during the "last move" of a converted path.
            next_move_timer.Stop();
            edge_transit_timer.Enabled = false;
            edge_transit_timer.Interval = EDGE_TRANSIT_TIMER_INTERVAL;
              // Interval timer helps out to skip the border crossing issue and basenames problem when we cross a region border during the "last move" of a converted path.
            edge_transit_timer.Stop();

            // Commands arrive only through IMs, and the handler stays attached until the form
            // closes.
            g_instance.Netcom.InstantMessageReceived += new EventHandler<OpenMetaverse.InstantMessageEventArgs>(process_im);
            // We're set up now. We will just sit back and relax and wait for the loadall command.
            initial_loadfiles_timer.Enabled = false;
            initial_loadfiles_timer.Interval = INITIAL_LOADFILES_TIMER_INTERVAL;
            initial_loadfiles_timer.Stop();
            // Fires once, 10 s after the form loads, to read this avatar's saved region files.
            initial_loadfiles_timer.Enabled = true;
            initial_loadfiles_timer.Start();
        }

        private void speak_out(string txt)
        {
            g_instance.Client.Self.Chat(txt, PUBLIC_CHANNEL, OpenMetaverse.ChatType.Normal);
        }

        /// <summary>
        /// Sleep blocks the calling thread for a full second after each line.
        /// </summary>
        private void speak_out_paused(string txt)
        {
            speak_out(txt);
            System.Threading.Thread.Sleep(SPEAK_OUT_PAUSE_TIME_MS);
        }

        /// <summary>
        /// Trims and lower-cases the name. An unknown name gives TRANSIT_TYPE_NONE, which callers
        /// treat as an error. With allow_fly_hover false the hover types become plain fly, with a
        /// spoken notice; only the move-list runner passes true.
        /// </summary>
        private byte transit_type_string_to_enumeration(string incoming_type, bool allow_fly_hover)
        {
            switch (incoming_type.Trim().ToLower())
            {
                case "walk":
                    return TRANSIT_TYPE_WALK;
                case "run":
                    return TRANSIT_TYPE_RUN;
                case "flyfield":
                    return TRANSIT_TYPE_FLY_FIELD;
                case "flycity":
                    return TRANSIT_TYPE_FLY_CITY;
                case "flyfield-then-hover":
                    if (allow_fly_hover) return TRANSIT_TYPE_FLY_FIELD_THEN_HOVER;
                    else
                    {
                        speak_out("Hovering not allowed now; converting to normal field fly");
                        return TRANSIT_TYPE_FLY_FIELD;
                    }
                case "flycity-then-hover":
                    if (allow_fly_hover) return TRANSIT_TYPE_FLY_CITY_THEN_HOVER;
                    else
                    {
                        speak_out("Hovering not allowed now; converting to normal city fly");
                        return TRANSIT_TYPE_FLY_CITY;
                    }
                case "teleport":
                    return TRANSIT_TYPE_TELEPORT;
                default:
                    return TRANSIT_TYPE_NONE;
            }
        }

        /// <summary>
        /// These must be exactly the names transit_type_string_to_enumeration accepts, because
        /// move-list rows are written with these names and read back with that function.
        /// </summary>
        private string transit_type_enumeration_to_string(byte incoming_type)
        {
            switch (incoming_type)
            {
                case TRANSIT_TYPE_WALK:
                    return "walk";
                case TRANSIT_TYPE_RUN:
                    return "run";
                case TRANSIT_TYPE_FLY_FIELD:
                    return "flyfield";
                case TRANSIT_TYPE_FLY_CITY:
                    return "flycity";
                case TRANSIT_TYPE_FLY_FIELD_THEN_HOVER:
                    return "flyfield-then-hover";
                case TRANSIT_TYPE_FLY_CITY_THEN_HOVER:
                    return "flycity-then-hover";
                case TRANSIT_TYPE_TELEPORT:
                    return "teleport";
                default:
                    return "transit-type-error";
            }
        }

        private void dijkstra_feedback(string whattosay, int cmd_channel, OpenMetaverse.UUID cmd_instance)
        {
            // Replies go out as "DIJKSTRAOUT|<reply UUID>|<text>", whispered on the caller's
            // channel, so a listener can pick out its own replies by the UUID.
            g_instance.Client.Self.Chat("DIJKSTRAOUT|" + cmd_instance + "|" + whattosay, cmd_channel, OpenMetaverse.ChatType.Whisper);
        }

        /// <summary>
        /// Setting the destination to -1 on every axis is the sentinel both trackers test for, so
        /// updates that arrive after a stop are ignored. Each handler is removed only when its flag
        /// says it was added.
        /// </summary>
        private void stop_tracking()
        // Hey, we already stopped the movement and thought we should stop the trackers. Are they already stopped?
        {
            // Clear out any leftover run target.
            g_current_dest_position3d.X = g_current_dest_position3d.Y = g_current_dest_position3d.Z = g_current_dest_position2d.X = g_current_dest_position2d.Y = -1;
            if (g_is_flight_tracking)
            {
                g_is_flight_tracking = false;
                g_instance.Client.Objects.TerseObjectUpdate -= this.flight_tracker;
            }
            if (g_is_ground_tracking)
            {
                g_is_ground_tracking = false;
                g_instance.Client.Objects.TerseObjectUpdate -= this.ground_tracker;
            }
        }

        /// <summary>
        /// The flags keep a tracker from being added twice, since a second += would run it twice
        /// per update. Flight or ground is chosen from g_is_flying, so that must already be set for
        /// the new leg.
        /// </summary>
        private void start_tracking()
        // Better start a new tracker, after turning off "other kind of" movement flags, if we did FLY vs WALK/RUN appropriately in the transit structure.
        {
            if (g_is_flying)
            {
                if (!g_is_flight_tracking)
                {
                    g_is_flight_tracking = true;
                    g_instance.Client.Objects.TerseObjectUpdate += this.flight_tracker;
                }
            }
            else
            {
                if (!g_is_ground_tracking)
                {
                    g_is_ground_tracking = true;
                    g_instance.Client.Objects.TerseObjectUpdate += this.ground_tracker;
                }
            }
        }

        /// <summary>
        /// Flying legs are driven by raw control flags, so all four are cleared and sent. Ground
        /// legs run on autopilot, which is cancelled instead. Teleport legs have nothing to stop.
        /// g_is_flying must still describe the leg being stopped.
        /// </summary>
        private void stop_movement()
        // stops "one leg" of our movement.
        {
            if (g_current_transit_type != TRANSIT_TYPE_TELEPORT)
            {
                stop_tracking();

                if (g_is_flying)
                {
                    g_instance.Client.Self.Movement.AtPos = false;
                    g_instance.Client.Self.Movement.AtNeg = false;
                    g_instance.Client.Self.Movement.UpPos = false;
                    g_instance.Client.Self.Movement.UpNeg = false;
                    g_instance.Client.Self.Movement.SendUpdate(false);
                }
                else
                {
                    g_instance.Client.Self.AutoPilotCancel();
                }
            }
              // For teleport, we're taken automatically to wherever we want to go by the TP_status_changed function. We don't need to start movement toward the target.
        }

        /// <summary>
        /// Seeding the last horizontal distance with the leg length gives horizontal_flight's
        /// not-moving test a previous distance for its first call. Ground legs hand the destination
        /// to autopilot as whole numbers, with Z one lower.
        /// </summary>
        private void start_movement(Vector3 rvec)
        // starts up movement on "one leg" of our move.
        {
            if (g_current_transit_type != TRANSIT_TYPE_TELEPORT)
            {
                if (g_is_flying)
                {
                    g_last_horizontal_flight_distance = g_current_leg_distance;
                    g_instance.Client.Self.Movement.AtPos = true;
                    g_instance.Client.Self.Movement.AtNeg = false;
                    vertical_flight();
                    g_instance.Client.Self.Movement.TurnToward(g_current_dest_position3d);
                }
                else
                {
                    g_instance.Client.Self.AutoPilotLocal(Convert.ToInt32(rvec.X), Convert.ToInt32(rvec.Y), Convert.ToInt32(rvec.Z - 1));
                }
                start_tracking();
            }
              // For teleport, we're taken automatically to wherever we want to go by the TP_status_changed function. We don't need to start movement toward the target.
        }

        /// <summary>
        /// Row 0 runs on the first tick, 100 ms later.
        /// </summary>
        private void start_dijkstra_transiting()
        // Stuff we just want to do to start out a dijkstra transit operation.
        {
            g_command_in_progress = true;
            g_dijkstra_move_line = 0;                   // Start at the beginning. Zero means we have to point FIRST_VERTEXX_OFFSET early, then increment to skip the FIRSTVERTEX command, then go to vertex #1.
            lvDijkstraMove.Focus();
            next_move_timer.Start();
            next_move_timer.Enabled = true;
        }

        private void stop_dijkstra_transiting()
        // Stuff we just want to do to end any dijkstra transit operation.
        {
            g_command_in_progress = false;
            if (g_active_command == DIJKSTRA_TRANSIT_COMMAND) stop_movement();
            else stop_tracking();
            // Get out of fly mode, if we're really in it, and If we're not flying to next anyhow, because those go into fly which is what we want.
            if ((g_current_transit_type != TRANSIT_TYPE_FLY_FIELD_THEN_HOVER) && (g_current_transit_type != TRANSIT_TYPE_FLY_CITY_THEN_HOVER))
            {
                g_instance.Client.Self.Movement.Fly = false;
                g_instance.Client.Self.Fly(false);
                g_instance.Client.Self.Movement.AlwaysRun = false;
                g_is_flying = false;
            }

            g_active_command = "";
            next_move_timer.Enabled = false;
            next_move_timer.Stop();
            edge_transit_timer.Enabled = false;
            edge_transit_timer.Stop();
            g_instance.Netcom.TeleportStatusChanged -= this.tp_status_changed;      // A teleport still on its way must not restart the move.
        }

        /// <summary>
        /// The IM digest must equal this value, so every instance that should obey the same caller
        /// needs the same group password in its configuration.
        /// </summary>
        private string get_md5()
        // returns the group password (which must match across instances) scrubbed through MD5.
        {
            String grouppw = g_instance.Config.CurrentConfig.GroupManPro;
            METAMD5 md5 = new METAMD5();
            return md5.MD5(grouppw);
        }

        /// <summary>
        /// A later line for the same pair overwrites the earlier cost and type. A one-way edge
        /// leaves [to, from] untouched, so that direction stays unset and is not an edge.
        /// </summary>
        private void define_edge(uint from, uint to, double distance, bool bidirectional, byte transit_type)
        // Put a distance and transit_type in our cost matrix for an edge. Some comments say we need a "bidirectional" flag. Hmm. Maybe. We'll see.
        {
            // Even though this is a one-way transit if bidirectional is false, we at least have the cost information in here that we need.
            g_current_region_dijkstra_info.edge_infos[from, to].cost = distance;
            g_current_region_dijkstra_info.edge_infos[from, to].transit_type = transit_type;
            if (bidirectional)
            {
                g_current_region_dijkstra_info.edge_infos[to, from].cost = distance;
                g_current_region_dijkstra_info.edge_infos[to, from].transit_type = transit_type;
            }
        }

        /// <summary>
        /// Scans indices 1 to vertex_count - 1; index 0 is never queued.
        /// </summary>
        private bool q_not_empty(ref bool[] in_q, byte vertex_count)
        // Checks a boolean array
        // "Is any of this array still set, or is it all false?"
        {
            for (int i = VERTEX_NONE + 1; i < vertex_count; i++)
            {
                if (in_q[i]) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the queued vertex with the smallest finite distance, with the lowest index
        /// winning ties. Returns VERTEX_NONE when every queued vertex is still at
        /// DIJKSTRA_INFINITY.
        /// </summary>
        private byte closest_valid_vertex(ref double[] distances, ref bool[] in_q, byte vertex_count)
        // Checks an array of "distances", the in_q array, and returns the array index for the closest vertex to our current_node
        {
            double dist = DIJKSTRA_INFINITY;
            byte retvert = VERTEX_NONE;       // 0 means none found.
            for (int i = VERTEX_NONE + 1; i < vertex_count; i++)
            {
                if (distances[i] < DIJKSTRA_INFINITY && in_q[i] && (distances[i] < dist))
                {
                    retvert = Convert.ToByte(i);
                    dist = distances[i];
                }
            }
            return retvert;
        }

        /// <summary>
        /// Builds row source_vertex of nexthops with plain Dijkstra. in_q serves as the queue and
        /// the minimum is found by a linear scan, so one tree costs O(V²). Index 0 is never queued
        /// or reached. Returns false as soon as any vertex cannot be reached.
        /// </summary>
        private bool compute_one_spf_tree(int source_vertex)
        {
            double[] distances = new double[g_current_region_dijkstra_info.vertex_count];
            bool[] in_q = new bool[g_current_region_dijkstra_info.vertex_count];
            for (int i = VERTEX_NONE + 1; i < g_current_region_dijkstra_info.vertex_count; i++)
            {
                distances[i] = DIJKSTRA_INFINITY;
                g_current_region_dijkstra_info.nexthops[source_vertex, i].nexthop = NEXTHOP_NONE;
                g_current_region_dijkstra_info.nexthops[source_vertex, i].transit_type = TRANSIT_TYPE_NONE;
                in_q[i] = true;
            }
            distances[source_vertex] = 0;
            while (q_not_empty(ref in_q, g_current_region_dijkstra_info.vertex_count))
            {
                byte current_node = closest_valid_vertex(ref distances, ref in_q, g_current_region_dijkstra_info.vertex_count);
                // VERTEX_NONE here means every vertex still in the queue is at DIJKSTRA_INFINITY,
                // so it cannot be reached from source_vertex. Every vertex is used as a source, so
                // one-way UNIEDGE and UNIPATH lines must still let every vertex reach every other
                // one, or the whole load fails.
                if (current_node == VERTEX_NONE) return false; // Couldn't find a valid, closest node to our current node. There's a hole in the cost graph.
                in_q[current_node] = false;
                for (int i = VERTEX_NONE + 1; i < g_current_region_dijkstra_info.vertex_count; i++)
                {
                    // Only a positive cost is an edge. Column 0 keeps the default 0, unset pairs
                    // hold EDGE_COST_NOT_SET (-1), and an edge between two vertices at the same
                    // position has distance 0, so none of them is ever followed.
                    if (g_current_region_dijkstra_info.edge_infos[current_node, i].cost > 0)
                    {
                        // This block does the edge relaxation, and records the next_hop from source, through the path, to the current destination.
                        if (distances[i] == DIJKSTRA_INFINITY || ((g_current_region_dijkstra_info.edge_infos[current_node, i].cost + distances[current_node]) < distances[i]))
                        {
                            distances[i] = distances[current_node] + g_current_region_dijkstra_info.edge_infos[current_node, i].cost;
                            if (current_node == source_vertex)
                            {
                                // A vertex relaxed straight from the source is its own first hop,
                                // and the transit type is that of the direct edge.
                                g_current_region_dijkstra_info.nexthops[source_vertex, i].nexthop = Convert.ToByte(i);
                                g_current_region_dijkstra_info.nexthops[source_vertex, i].transit_type = g_current_region_dijkstra_info.edge_infos[source_vertex, i].transit_type;
                            }
                            else
                            {
                                // A vertex reached through current_node takes over current_node's
                                // first hop from the source, so nexthops[source, goal] always
                                // names the first vertex after the source, never the one just
                                // before the goal. Example: the path 1→3→5 leaves
                                // nexthops[1,5].nexthop = 3, and the transit type stored is that
                                // of edge 1→3, the edge walked first.
                                byte upper_node = g_current_region_dijkstra_info.nexthops[source_vertex, i].nexthop = g_current_region_dijkstra_info.nexthops[source_vertex, current_node].nexthop;
                                g_current_region_dijkstra_info.nexthops[source_vertex, i].transit_type = g_current_region_dijkstra_info.edge_infos[source_vertex, upper_node].transit_type;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one tree per vertex, so the work grows with the cube of the vertex count.
        /// Example: 254 vertices take about 254³ ≈ 16.4 million relaxation steps. The first
        /// unreachable vertex stops the whole load.
        /// </summary>
        private bool compute_all_spf_trees()
        // Just goes through the vertexes and repeatedly calls Dijkstra to build a shortest-path-first tree from each of them.
        // Returns false if there were unreachable nodes.
        {
            for (int i = VERTEX_NONE + 1; i < g_current_region_dijkstra_info.vertex_count; i++)
            {
                if (!compute_one_spf_tree(i)) return false;
            }

            return true;
        }

        private void make_current_region_dijkstra_info_null()
        // Assign a pointer to the empty_ structure, the lousy "not found so you know you're looking in the wrong place" structure.
        {
            foreach (Dijkstra_Region_Info this_one in g_regions_dijkstra_info)
            {
                // Loaded region names are always lower-cased, so none can equal
                // DIJKSTRA_NULL_REGION with its upper-case letters. A load therefore never
                // replaces or removes this entry, and this search always finds it.
                if (this_one.region_name == DIJKSTRA_NULL_REGION)
                {
                    g_current_region_dijkstra_info = this_one;
                    return;
                }
            }
        }

        private int get_dijkstra_vertex_count_by_region(string region_name)
        // This just helps out with some debugging at the client-monitoring part of the system.
        {
            string lower_region = region_name.ToLower();

            foreach (Dijkstra_Region_Info this_one in g_regions_dijkstra_info)
            {
                if (this_one.region_name == lower_region)
                {
                    // vertex_count includes the unused index 0, so one is taken off.
                    if (this_one.vertex_count >= VERTEX_NONE + 1) return this_one.vertex_count - 1;
                    else return 0;
                }
            }
            return -1;  // No mo'!
        }

        private bool set_current_region_dijkstra_info_by_region(string region_name)
        // Returns true if it can find an appropriate region_dijkstra_info structure and associates our pointer with it, returns false otherwise.
        {
            string lower_region = region_name.ToLower();

            if (lower_region != g_current_region_dijkstra_info.region_name)
            {
                // We just left the region that's represented in g_current_region_dijkstra_info.
                make_current_region_dijkstra_info_null();

                foreach (Dijkstra_Region_Info this_one in g_regions_dijkstra_info)
                {
                    if (this_one.region_name == lower_region)
                    {
                        g_current_region_dijkstra_info = this_one;     // Found the region...
                        break;
                    }
                }
                if (g_current_region_dijkstra_info.region_name == lower_region) return true;    // We found the right region...
                return false;      // We didn't find the right region...
            }

            else return true;   // We didn't have to find the new region, we're already there! (window shopping?)
        }

        private T[,] ResizeArray<T>(T[,] original, uint x, uint y)
        {
            T[,] newArray = new T[x, y];
            int minX = Math.Min(original.GetLength(0), newArray.GetLength(0));
            int minY = Math.Min(original.GetLength(1), newArray.GetLength(1));
            for (int i = 0; i < minY; i++)
            {
                Array.Copy(original, i * original.GetLength(0), newArray, i * newArray.GetLength(0), minX);
            }
            return newArray;
        }

        /// <summary>
        /// Returns the area's stored size when the point is inside, and EDGE_COST_NOT_SET (-1) when
        /// it is not, so callers treat any value &gt;= 0 as a hit. Points exactly on a box or
        /// cylinder boundary count as inside.
        /// </summary>
        private double is_this_position_in_this_bounding_area(Vector3 this_vertex, Bounding_Area this_ba)
        // Passed in a bounding area and a point, looks for if the point is in the bounding area. If it is, return its area. If it's not, return EDGE_COST_NOT_SET.
        {
            bool retval = false;

            switch (this_ba.type)
            {
                case BOUNDING_AREA_BOX:
                    // If "after" the first point, and "before" the second point, in the point's x-direction...
                    if (this_ba.v1.X <= this_vertex.X && this_ba.v2.X >= this_vertex.X &&
                        this_ba.v1.Y <= this_vertex.Y && this_ba.v2.Y >= this_vertex.Y &&
                        this_ba.v1.Z <= this_vertex.Z && this_ba.v2.Z >= this_vertex.Z)
                    {
                        retval = true;
                    }
                    break;
                case BOUNDING_AREA_CYLINDER:
                    // If we're between the min and max Z values, and the horizontal distance from the center (v1.X, v1.Y) is within the radius (v2.X)...
                    g_temp_v3.X = this_ba.v1.X;
                    g_temp_v3.Y = this_ba.v1.Y;
                    g_temp_v3.Z = this_vertex.Z;
                    if (this_ba.v1.Z <= this_vertex.Z && this_ba.v2.Z >= this_vertex.Z &&
                        Vector3.Distance(g_temp_v3, this_vertex) <= this_ba.v2.X)
                    {
                        retval = true;
                    }
                    break;
                case BOUNDING_AREA_TRIANGLE:
                    // Just check the Z: setup isn't going to save much time on the rest...
                    if (this_ba.v1.Z <= this_vertex.Z && this_ba.v2.Z >= this_vertex.Z)
                    {
                        // d1, d2 and d3 are the cross products of each side with the point, taken
                        // around the triangle in one direction. The point is inside when all three
                        // share a sign, whichever way the corners wind. A point exactly on a side
                        // gives 0 and counts as outside.
                        double d1 = (this_vertex.Y - this_ba.v1.Y) * (this_ba.v2.X - this_ba.v1.X) - (this_vertex.X - this_ba.v1.X) * (this_ba.v2.Y - this_ba.v1.Y);
                        double d2 = (this_vertex.Y - this_ba.v3.Y) * (this_ba.v1.X - this_ba.v3.X) - (this_vertex.X - this_ba.v3.X) * (this_ba.v1.Y - this_ba.v3.Y);
                        double d3 = (this_vertex.Y - this_ba.v2.Y) * (this_ba.v3.X - this_ba.v2.X) - (this_vertex.X - this_ba.v2.X) * (this_ba.v3.Y - this_ba.v2.Y);
                        if (d1 * d3 > 0 && d3 * d2 > 0) retval = true;
                    }
                    break;
            }

            if (retval) 
                return this_ba.area;
            else
                return EDGE_COST_NOT_SET;   // Not in the area.
        }

        /// <summary>
        /// Returns the 0-based index of the smallest containing area, or BOUNDING_AREA_BACKGROUND
        /// (-1). On a tie the area listed first in the file wins, because the comparison is strict.
        /// </summary>
        private int best_bounding_area_for_position(Vector3 this_position)
        // Find the bounding area that contains this position, but is the smallest of them that do so.
        {
            double best_area = EDGE_COST_NOT_SET;
            double this_bounding_area;
            int this_ba_retval = BOUNDING_AREA_BACKGROUND;

            for (int this_bounding_area_count = VERTEX_NONE; this_bounding_area_count < g_current_region_dijkstra_info.bounding_area_count; this_bounding_area_count++)
            {
                this_bounding_area = is_this_position_in_this_bounding_area(this_position, g_current_region_dijkstra_info.bounding_areas[this_bounding_area_count]);
                if (this_bounding_area >= 0)
                {
                    if (this_bounding_area < best_area || best_area < 0)
                    {
                        this_ba_retval = this_bounding_area_count;
                        best_area = this_bounding_area;
                    }
                }
            }
            return this_ba_retval;
        }

        /// <summary>
        /// Parses one region file in a fixed order: REGION, VERTEXCOUNT, exactly that many VERTEX
        /// lines, and then any mix of EDGE, PATH, UNIEDGE, UNIPATH and BOUNDING_ lines. Returns
        /// "PASS" and the region, or "FAIL", the region, the line number and a message, all joined
        /// by DIJKSTRA_RETURN_DELIMETER. our_region stays "***NOT_SET***" if the file fails before
        /// its REGION line.
        /// </summary>
        private string load_region_information_file(string file, bool debug, out string our_region)
        {
            our_region = "***NOT_SET***";
            int num_bounding_areas = 0;
            uint line_num = 0;
            try
            {
                string line, first_field;
                bool expect_region_yet = true, expect_vertex_count_yet = false, expect_vertices_yet = false, expect_walkobject_vertices_yet = false;
                byte internal_vertex_count = 0, vertex_num, target_vertex, start_vertex;
                int expect_vertices = 0, got_edges = 0;
                Vector3 bounding_v1 = new Vector3(0, 0, 0);     // Default to a zero-bounding-box.
                Vector3 bounding_v2 = new Vector3(0, 0, 0);     // Default to a zero-bounding-box.
                Vector3 bounding_v3 = new Vector3(0, 0, 0);     // Default to a zero-bounding-box.
                byte bounding_type = BOUNDING_AREA_NONE;
                double bounding_area = EDGE_COST_NOT_SET;
                byte transit_type;
                string[] lines = System.IO.File.ReadAllLines(file);

                foreach (string file_line in lines)
                {
                    line_num++;

                    // Everything up to and including the first ">>>" is dropped, so a line may
                    // carry a prefix before its command. The emptiness test below looks at the raw
                    // line, not the stripped one.
                    int found_at = file_line.IndexOf(">>>");
                    if (found_at < 0) line = file_line; else line = file_line.Substring(found_at + 3);

                    if (file_line.Length > 0)
                    {
                        string[] field = line.Split('|');
                        first_field = field[0].ToUpper();
                        // COMMENT lines are skipped in every state, so they may appear anywhere in
                        // the file.
                        if (first_field != "COMMENT")
                        {
                            if (expect_region_yet)
                            {
                                if (first_field != "REGION")
                                {
                                    return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "REGION|region-name must be first line";
                                }
                                else
                                {
                                    our_region = field[1].ToLower();   // Convert it to lower case.
                                    if (debug) speak_out("For file: '" + file + "': Read in region of [" + our_region + "]");
                                    expect_region_yet = false;
                                    expect_vertex_count_yet = true;
                                }
                            }

                            else if (expect_vertex_count_yet)
                            {
                                if (first_field != "VERTEXCOUNT")
                                {
                                    return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "VERTEXCOUNT|# must be second line.";
                                }
                                else
                                {
                                    // A value over 255 or a non-number never reaches the range
                                    // check: Convert.ToByte throws, and the catch at the end
                                    // reports the line. A missing field ends the same way through
                                    // IndexOutOfRangeException.
                                    internal_vertex_count = Convert.ToByte(field[1]); // internal_vertex_count is byte, so it's already limited to 255.
                                    // An edge needs two different vertices, so fewer than 2 could
                                    // hold no edge. 254 keeps vertex_count, one more than this,
                                    // within a byte.
                                    if (internal_vertex_count < 2 || internal_vertex_count > 254)
                                        return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "VERTEXCOUNT must be greater than 1 and less than 255.";
                                    else
                                    {
                                        if (debug) speak_out("For file: '" + file + "': Read in vertex count of [" + Convert.ToString(internal_vertex_count) + "]");

                                        // Each time we successfully reload a region, we allocate a whole new Dijkstra Info Structure.
                                        g_current_region_dijkstra_info = new Dijkstra_Region_Info(our_region, internal_vertex_count);
                                        expect_vertex_count_yet = false;
                                        expect_vertices_yet = true;
                                        expect_vertices = internal_vertex_count;   // We expect that many vertices to come in.
                                    }
                                }
                            }

                            else if (expect_vertices_yet)
                            {
                                if (first_field != "VERTEX")
                                {
                                    return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "Insufficient VERTEX lines to match VERTEXCOUNT.";
                                }
                                else
                                {
                                    vertex_num = Convert.ToByte(field[1]);
                                    if (vertex_num < 1 || vertex_num > internal_vertex_count)
                                        return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "Bad VERTEX number of " + field[1] + ".";
                                    else
                                    {
                                        g_current_region_dijkstra_info.vertices[vertex_num].X = Convert.ToSingle(field[2]);
                                        g_current_region_dijkstra_info.vertices[vertex_num].Y = Convert.ToSingle(field[3]);
                                        g_current_region_dijkstra_info.vertices[vertex_num].Z = Convert.ToSingle(field[4]);
                                        if (debug) speak_out("For file: '" + file + "': Read in vertex #" + Convert.ToString(vertex_num) + " of <" + Convert.ToString(g_current_region_dijkstra_info.vertices[vertex_num].X) + ", " + Convert.ToString(g_current_region_dijkstra_info.vertices[vertex_num].Y) + ", " + Convert.ToString(g_current_region_dijkstra_info.vertices[vertex_num].Z) + ">");
                                        // Parsing moves on to edges and bounding areas once this
                                        // reaches 0. Example: VERTEXCOUNT|3 needs exactly three
                                        // VERTEX lines before the first EDGE or BOUNDING_ line.
                                        if (--expect_vertices <= 0) // Counting down to 0...
                                        {
                                            expect_vertices_yet = false;
                                            expect_walkobject_vertices_yet = true;
                                        }
                                    }
                                }
                            }

                            else if (expect_walkobject_vertices_yet)
                            {
                                // Bounding lines and edge lines may be mixed in any order here.
                                // Edges need all vertices read first, because their cost is the
                                // distance between vertex positions.
                                if (first_field == "BOUNDING_BOX" || first_field == "BOUNDING_CYLINDER" || first_field == "BOUNDING_TRIANGLE")
                                {
                                    if (first_field == "BOUNDING_BOX")
                                    {
                                        bounding_v1.X = Convert.ToSingle(field[1]);
                                        bounding_v1.Y = Convert.ToSingle(field[2]);
                                        bounding_v1.Z = Convert.ToSingle(field[3]);
                                        bounding_v2.X = Convert.ToSingle(field[4]);
                                        bounding_v2.Y = Convert.ToSingle(field[5]);
                                        bounding_v2.Z = Convert.ToSingle(field[6]);
                                        bounding_type = BOUNDING_AREA_BOX;
                                        // Just clean up our info, so we don't worry about vector magnitudes later, which takes extra processor time.
                                        float swap_v;
                                        // The box test in is_this_position_in_this_bounding_area
                                        // needs v1 to be the low corner and v2 the high corner on
                                        // every axis. These swaps make that true whatever order
                                        // the file gives.
                                        if (bounding_v1.X > bounding_v2.X) { swap_v = bounding_v1.X; bounding_v1.X = bounding_v2.X; bounding_v2.X = swap_v; }
                                        if (bounding_v1.Y > bounding_v2.Y) { swap_v = bounding_v1.Y; bounding_v1.Y = bounding_v2.Y; bounding_v2.Y = swap_v; }
                                        if (bounding_v1.Z > bounding_v2.Z) { swap_v = bounding_v1.Z; bounding_v1.Z = bounding_v2.Z; bounding_v2.Z = swap_v; }
                                        if (bounding_v1.X < 0 || bounding_v1.Y < 0 || bounding_v1.Z < 0 || bounding_v1 == bounding_v2)
                                            return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "BOUNDING_BOX X/Y/Zs must be >= 0 and the two locations cannot specify the same point in space";

                                        // Example: corners <10,10,0> and <20,30,5> give a volume
                                        // of 10 × 20 × 5 = 1000.
                                        bounding_area = (bounding_v2.X - bounding_v1.X) * (bounding_v2.Y - bounding_v1.Y) * (bounding_v2.Z - bounding_v1.Z);
                                        if (debug) speak_out("For file: '" + file + "': Read in bounding box of <" + Convert.ToString(bounding_v1.X) + ", " + Convert.ToString(bounding_v1.Y) + ", " + Convert.ToString(bounding_v1.Z) +
                                                                                                ">, <" + Convert.ToString(bounding_v2.X) + ", " + Convert.ToString(bounding_v2.Y) + ", " + Convert.ToString(bounding_v2.Z) +
                                                                                                "> Area = " + Convert.ToString(bounding_area));
                                    }
                                    else if (first_field == "BOUNDING_CYLINDER")
                                    {
                                        // Field order is centre X, centre Y, bottom Z, top Z,
                                        // diameter. v2.Y is not read by the cylinder test.
                                        bounding_v1.X = Convert.ToSingle(field[1]);     // The x of the center
                                        bounding_v1.Y = Convert.ToSingle(field[2]);     // The y of the center
                                        bounding_v1.Z = Convert.ToSingle(field[3]);     // The bottom center of the region (in z).
                                        bounding_v2.Z = Convert.ToSingle(field[4]);     // The top center of the region (in z).
                                        bounding_v2.X = Convert.ToSingle(field[5]) / 2; // This number is converted to a RADIUS.
                                        bounding_v2.Y = 0;       // Not used.
                                        bounding_type = BOUNDING_AREA_CYLINDER;
                                        // Just Error-Check and Clean up our info, so we don't worry about vector magnitudes later, which takes extra processor time.
                                        if (bounding_v1.X < 0 || bounding_v1.Y < 0 || bounding_v1.Z < 0 || bounding_v2.X <= 0 || bounding_v1.Z == bounding_v2.Z || bounding_v2.Z <= 0)
                                            return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "BOUNDING_CYLINDER params must be >= 0, final two must be > 0, and bottomZ != topZ";
                                        // Example: diameter 10, bottom 20 and top 30 give radius 5
                                        // and a volume of π × 25 × 10 ≈ 785.4.
                                        bounding_area = (3.1415926535897932384626433 * bounding_v2.X * bounding_v2.X) * (bounding_v2.Z - bounding_v1.Z); // I *memorized* this number? :-o
                                        if (debug) speak_out("For file: '" + file + "': Read in bounding cylinder of <" + Convert.ToString(bounding_v1.X) + ", " + Convert.ToString(bounding_v1.Y) + ", " + Convert.ToString(bounding_v1.Z) +
                                                                                                ">, <" + Convert.ToString(bounding_v2.X) + ", " + Convert.ToString(bounding_v2.Y) + ", " + Convert.ToString(bounding_v2.Z) +
                                                                                                "> Area = " + Convert.ToString(bounding_area));

                                    }
                                    else if (first_field == "BOUNDING_TRIANGLE")
                                    {
                                        bounding_v1.X = Convert.ToSingle(field[1]);       // Location 1, X and Y
                                        bounding_v1.Y = Convert.ToSingle(field[2]);       // Location 1, X and Y
                                        bounding_v1.Z = Convert.ToSingle(field[3]);       // Height of Location 1
                                        bounding_v2.X = Convert.ToSingle(field[4]);       // Location 2, X and Y
                                        bounding_v2.Y = Convert.ToSingle(field[5]);       // Location 2, X and Y
                                        bounding_v2.Z = Convert.ToSingle(field[6]);       // Height of Location 2
                                        bounding_v3.X = Convert.ToSingle(field[7]);       // Location 3, X and Y
                                        bounding_v3.Y = Convert.ToSingle(field[8]);       // Location 3, X and Y
                                        bounding_v3.Z = 0;                                // Location 3, Z
                                        // Just Error-Check and Clean up our info, so we don't worry about vector magnitudes later, which takes extra processor time.
                                        float swap_f;
                                        // The triangle test checks v1.Z <= Z <= v2.Z, so the two
                                        // heights are put in that order here. Fields 3 and 6 are
                                        // the bottom and top of the prism, and the third corner
                                        // has no height of its own.
                                        if (bounding_v1.Z > bounding_v2.Z) { swap_f = bounding_v1.Z; bounding_v1.Z = bounding_v2.Z; bounding_v2.Z = swap_f; }

                                        bounding_type = BOUNDING_AREA_TRIANGLE;
                                        if (bounding_v1.X < 0 || bounding_v1.Y < 0 || bounding_v1.Z < 0 || bounding_v2.X < 0 || bounding_v2.Y < 0 || bounding_v2.Z < 0 || bounding_v3.X < 0 || bounding_v3.Y < 0 || bounding_v1.Z == bounding_v2.Z)
                                            return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "All BOUNDING_TRIANGLE parameters must be >= 0, and there must be some height to the triangle.";

                                        // Compute the triangle's base area from its three side lengths (Heron's formula).
                                        Vector3 ltv1 = new Vector3(bounding_v1.X, bounding_v1.Y, 0);
                                        Vector3 ltv2 = new Vector3(bounding_v2.X, bounding_v2.Y, 0);
                                        Vector3 ltv3 = new Vector3(bounding_v3.X, bounding_v3.Y, 0);

                                        double a = Vector3.Distance(ltv1, ltv2);
                                        double b = Vector3.Distance(ltv2, ltv3);
                                        double c = Vector3.Distance(ltv3, ltv1);
                                        double s = ((a + b + c) / 2); // Smarter people use this triangle area method.
                                        double r = s * (s - a) * (s - b) * (s - c);
                                        // Example: a 3-4-5 footprint gives s = 6, r = 6 × 3 × 2 ×
                                        // 1 = 36 and an area of 6. This is a floor area, not a
                                        // volume.
                                        bounding_area = Math.Sqrt(r);

                                        if (debug) speak_out("For file: '" + file + "': Read in bounding triangle of <" + Convert.ToString(bounding_v1.X) + ", " + Convert.ToString(bounding_v1.Y) + ", " + Convert.ToString(bounding_v1.Z) +
                                                                                                ">, <" + Convert.ToString(bounding_v2.X) + ", " + Convert.ToString(bounding_v2.Y) + ", " + Convert.ToString(bounding_v2.Z) +
                                                                                                ">, <" + Convert.ToString(bounding_v3.X) + ", " + Convert.ToString(bounding_v3.Y) + ", " + Convert.ToString(bounding_v3.Z) +
                                                                                                "> Area = " + Convert.ToString(bounding_area));


                                    }
                                    // Common actions for all "bounding" definitions. Assign it to the array. A resize of one under the hood probably happens every time through.
                                    if (num_bounding_areas == BOUNDING_AREA_NONE) g_current_region_dijkstra_info.bounding_areas = new Bounding_Area[1]; // Allocate the first element.
                                    else Array.Resize(ref g_current_region_dijkstra_info.bounding_areas, num_bounding_areas + 1); // Allocate an additional element.

                                    // The array grows by one for each bounding line, and
                                    // Array.Resize copies every element each time.
                                    // num_bounding_areas is the next free 0-based index.
                                    g_current_region_dijkstra_info.bounding_areas[num_bounding_areas].v1 = bounding_v1;
                                    g_current_region_dijkstra_info.bounding_areas[num_bounding_areas].v2 = bounding_v2;
                                    g_current_region_dijkstra_info.bounding_areas[num_bounding_areas].v3 = bounding_v3;
                                    g_current_region_dijkstra_info.bounding_areas[num_bounding_areas].type = bounding_type;
                                    g_current_region_dijkstra_info.bounding_areas[num_bounding_areas].area = bounding_area;
                                    num_bounding_areas++;
                                }
                                else if (first_field == "EDGE" || first_field == "PATH" || first_field == "UNIEDGE" || first_field == "UNIPATH")
                                {
                                    transit_type = TRANSIT_TYPE_WALK;   // Default traveling method.
                                    // With no fourth field the edge is a walk. Hover types pass
                                    // here with allow_fly_hover false, so they are accepted but
                                    // stored as the plain fly type after a spoken notice.
                                    if (field.Length > 3)
                                    {
                                        if ((transit_type = transit_type_string_to_enumeration(field[3], false)) == TRANSIT_TYPE_NONE)
                                            return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "Transit type must be walk, run, flyfield, flycity, or teleport.";
                                    }
                                    start_vertex = Convert.ToByte(field[1]);
                                    if (start_vertex < 1 || start_vertex > internal_vertex_count)
                                        return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "Bad " + first_field + " vertex number of " + field[1] + ".";
                                    target_vertex = Convert.ToByte(field[2]);
                                    if (target_vertex < 1 || target_vertex > internal_vertex_count)
                                        return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "Bad " + first_field + " vertex number of " + field[2] + ".";
                                    if (start_vertex == target_vertex)
                                        return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "The two vertices cannot be the same with a " + first_field + " command.";

                                    // Note that a repeated path is not rejected -- the last one wins, in this direction and (if bidirectional) in the other.
                                    // Note also that "bidirectional" means path from start to target is the same as target to start, and it's to "define_edge" through both directions.
                                    bool bidirectional = (first_field == "EDGE" || first_field == "PATH");
                                    // The cost is the straight-line distance between the two
                                    // vertex positions, so moving a VERTEX changes the cost of
                                    // every edge that uses it. UNIEDGE and UNIPATH set only start
                                    // to target. The reverse direction stays unset and is not an
                                    // edge unless another line defines it.
                                    define_edge(start_vertex, target_vertex, Vector3.Distance(g_current_region_dijkstra_info.vertices[start_vertex], g_current_region_dijkstra_info.vertices[target_vertex]), bidirectional, transit_type);
                                    got_edges++;
                                    if (debug) speak_out("Read in " + first_field + " of [" + Convert.ToString(start_vertex) + ", " + Convert.ToString(target_vertex) +
                                            "] Distance = " + Convert.ToString(g_current_region_dijkstra_info.edge_infos[start_vertex, target_vertex].cost) +
                                            " Transit = " + transit_type_enumeration_to_string(g_current_region_dijkstra_info.edge_infos[start_vertex, target_vertex].transit_type));
                                }
                                else return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "Expecting EDGE, UNIEDGE or BOUNDING_ commands in file at this point";
                            }
                        }
                    }
                }

                // OKAY, first of all, if we didn't successfully read everything in, tell somebody.
                if (expect_region_yet) return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "File ended before even seeing the REGION line.";
                if (expect_vertex_count_yet) return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "File ended before even seeing the VERTEXCOUNT line.";
                if (expect_vertices_yet) return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "File ended before seeing all the VERTEX entries we need.";
                if (got_edges < 1) return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "Need to have at least one EDGE or UNIEDGE.";
            }
            catch (Exception e)
            {
                return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "File usage fail: " + e.Message;
            }

            // Finish allocating the bounding areas, and assign a bounding area to each vertex.
            g_current_region_dijkstra_info.bounding_area_count = num_bounding_areas;
            // Each vertex is owned by the smallest bounding area that contains it, or by the
            // background (-1) when none does. get_closest_vertex only considers vertices owned by
            // the same area as the position it is given.
            for (int this_vertex_count = VERTEX_NONE + 1; this_vertex_count < g_current_region_dijkstra_info.vertex_count; this_vertex_count++)
            {
                g_current_region_dijkstra_info.vertex_to_bounding_area_map[this_vertex_count] = best_bounding_area_for_position(g_current_region_dijkstra_info.vertices[this_vertex_count]);
                // Printed area numbers are 1-based, so the background prints as 0.
                if (debug) speak_out("Bounding area for vertex #" + Convert.ToString(this_vertex_count) + " = " + Convert.ToString(g_current_region_dijkstra_info.vertex_to_bounding_area_map[this_vertex_count] + 1));
            }
            // Now scan the list of bounding areas to make sure they all have at least one vertex owned directly by them (otherwise, we can't use the bounding area.)
            for (int this_bounding_area_count = VERTEX_NONE; this_bounding_area_count < g_current_region_dijkstra_info.bounding_area_count; this_bounding_area_count++)
            {
                // An area with no vertex of its own would leave every position inside it without a
                // start or finish vertex, because get_closest_vertex only offers vertices of the
                // position's own area. Such a file is refused. Area numbers in the message are
                // 1-based.
                bool found_one = false;
                for (int this_vertex_count = VERTEX_NONE + 1; this_vertex_count < g_current_region_dijkstra_info.vertex_count; this_vertex_count++)
                {
                    if (g_current_region_dijkstra_info.vertex_to_bounding_area_map[this_vertex_count] == this_bounding_area_count)
                    {
                        found_one = true;
                        break;
                    }
                }
                if (!found_one)
                {
                    return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + Convert.ToString(line_num) + DIJKSTRA_RETURN_DELIMETER + "There is no vertex in bounding area #" + Convert.ToString(this_bounding_area_count + 1);
                }
            }
            return "PASS" + DIJKSTRA_RETURN_DELIMETER + our_region;
        }

        private string load_and_run_dijkstra(string filename, bool debug, out string region_name)
        // We reload the Dijkstra structures into the front of our linked list.
        {
            // Begin by loading up the file, and pass any failure back out.
            string load_results = load_region_information_file(filename, debug, out region_name);
            // Callers read only fields 0 and 1. Field 1 is the region name, which the loader
            // lower-cases, so it can never contain the upper-case delimiter and shift the fields.
            string[] load_fields = Regex.Split(load_results, DIJKSTRA_RETURN_DELIMETER);
            if (load_fields[0] == "FAIL") { make_current_region_dijkstra_info_null(); return load_results; }   // pass it back out, and leave no half-built region current.
            string our_region = load_fields[1];                             // But we still need to pass it back in...

            // If it's good, let's go back and build the SPF trees:
            if (!compute_all_spf_trees()) { make_current_region_dijkstra_info_null(); return "FAIL" + DIJKSTRA_RETURN_DELIMETER + our_region + DIJKSTRA_RETURN_DELIMETER + "0" + DIJKSTRA_RETURN_DELIMETER + "There are unreachable vertices after the Dijkstra shortest path first computation. This is usually caused by not having a complete list of edges defined. Check things closely."; }

            // Null the cost matrix here to save space...
            g_current_region_dijkstra_info.edge_infos = null;

            // Okay, we should get rid of the old region information, if there was any of this particular name, now that the new one is good...
            foreach (Dijkstra_Region_Info this_one in g_regions_dijkstra_info)
            {
                // The break comes right after Remove because enumerating a LinkedList any further
                // after it changes throws InvalidOperationException.
                if (this_one.region_name == our_region)
                {
                    g_regions_dijkstra_info.Remove(this_one);
                    break;
                }
            }

            // Okay, finally we're ready to define this region in our list of known regions. Note that if we recompute with the same name, we've removed the old one just above, so we only have one path back per region, ever.
            g_regions_dijkstra_info.AddFirst(g_current_region_dijkstra_info);

            return "PASS" + DIJKSTRA_RETURN_DELIMETER + our_region;
        }

        /// <summary>
        /// Returns the vertex nearest our_position among those owned by the position's own bounding
        /// area, using background vertices for a position outside every area. Returns VERTEX_NONE
        /// when that area owns no vertex. It reads g_current_region_dijkstra_info, so
        /// validate_move_params must select the region first.
        /// </summary>
        private byte get_closest_vertex(Vector3 our_position)
        {
            byte our_vertex = VERTEX_NONE;
            double our_vertex_distance = DIJKSTRA_INFINITY;
            double this_vertex_distance;
            Vector3 this_location;

            // Find out what bounding area contains our "position" (use the overlay, that was done at "load" time)
            int our_bounding_area = best_bounding_area_for_position(our_position);
            // Now find the vertex that's closest to our_position.
            for (byte this_vertex = VERTEX_NONE + 1; this_vertex < g_current_region_dijkstra_info.vertex_count; this_vertex++)
            {
                  // Is this an acceptable vertex to start checking?
                  if (our_bounding_area == g_current_region_dijkstra_info.vertex_to_bounding_area_map[this_vertex])
                  {
                      this_location = g_current_region_dijkstra_info.vertices[this_vertex];

                      this_vertex_distance = Vector3.Distance(this_location, our_position);
                      if (this_vertex_distance < our_vertex_distance)
                      {
                          our_vertex = this_vertex;
                          our_vertex_distance = this_vertex_distance;
                      }
                  }
            }
            return our_vertex;
        }

        /// <summary>
        /// Writes a row as "x,y,z,type" with the type's text name. next_move_timer_tick parses it
        /// back with transit_type_string_to_enumeration.
        /// </summary>
        private void add_edge_transit_to_list(Vector3 thisPos, byte transit_type)
        {
            ListViewItem ToAdd = new ListViewItem();
            ToAdd.Text = DIJKSTRA_TRANSIT_COMMAND;
            ListViewItem.ListViewSubItem LSVI = new ListViewItem.ListViewSubItem();
            LSVI.Text = Convert.ToString(thisPos.X) + "," + Convert.ToString(thisPos.Y) + "," + Convert.ToString(thisPos.Z) + "," + transit_type_enumeration_to_string(transit_type);
            ToAdd.SubItems.Add(LSVI);
            lvDijkstraMove.Items.Add(ToAdd);
        }

        /// <summary>
        /// Fills lvDijkstraMove with one TRANSIT row per vertex from start_vertex to finish_vertex
        /// along the stored shortest paths, plus one row to finish_position when that is not all
        /// zero, and then starts the move. Every failure is reported before the list is cleared, so
        /// a refused move leaves the old list in place.
        /// </summary>
        private void setup_transit(bool hover, bool always_run, bool final_turn, Vector3 final_turn_vector, byte start_vertex, byte start_transit, byte finish_vertex, byte finish_transit, Vector3 finish_position)
        // Assumes that the bullseye vertex has already been figured out by the caller, by calling get_closest_vertex, and that it's an accurate number.
        {
            // Check basic vertex info that we'll use to copy out the edge stuff...
            if (start_vertex < VERTEX_NONE + 1 || start_vertex >= g_current_region_dijkstra_info.vertex_count)
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|BAD_START_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }
            if (finish_vertex < VERTEX_NONE + 1 || finish_vertex >= g_current_region_dijkstra_info.vertex_count)
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|BAD_FINISH_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }

            // Temporary, un-optimized, non-space-making "move" that we start with...
            int cnt = g_current_region_dijkstra_info.vertex_count;
            int cnt2 = 0;
            Next_Hop[] nexthop_path = new Next_Hop[cnt];
            // Row 0 is the move from wherever the avatar is now to start_vertex. It uses the
            // caller's start_transit, not any edge type.
            byte current_vertex = nexthop_path[0].nexthop = start_vertex;     // You have to jump to the first vertex number.
            nexthop_path[0].transit_type = start_transit;     // How we get from US to the vertex, number 0's "nexthop", is the same as "start_transit".

            // hmm. This is easy with the team-fortress SPF trees. "nexthop []" becomes "nexthop[current_vertex][target_vertex]".
            // and instead of setting current_vertex = nexthop[current_vertex], leave current_vertex alone until we're off the "break".
            bool have_both_legs = false;
            while (!have_both_legs)
            {
                if (finish_vertex == current_vertex) have_both_legs = true;
                else
                {
                    cnt2++;     // yeah, I know... use a subtlety, not an obviousity.
                    // A path cannot have more hops than there are vertices, so passing cnt means
                    // the nexthop chain never reaches finish_vertex.
                    if (cnt2 > cnt)
                    {
                        dijkstra_feedback("FAIL|DIJKSTRAMOVE|FINISH_VERTEX_TOO_FAR", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                        return;      // We went around the corner...
                    }
                    // nexthops[current, finish] gives both the next vertex and the transit type of
                    // the edge from current to it, so each row holds the way to cross exactly that
                    // edge. Example: start 2 and finish 7, with nexthops[2,7] = 4 and
                    // nexthops[4,7] = 7, gives rows for vertices 2, 4 and 7, and the first row
                    // uses start_transit.
                    nexthop_path[cnt2].transit_type = g_current_region_dijkstra_info.nexthops[current_vertex, finish_vertex].transit_type;
                    current_vertex = g_current_region_dijkstra_info.nexthops[current_vertex, finish_vertex].nexthop;
                    nexthop_path[cnt2].nexthop = current_vertex;
                }
            }
            lvDijkstraMove.Items.Clear();
            byte transit_t;
            for (int i = 0; i <= cnt2; i++)
            {
                transit_t = nexthop_path[i].transit_type;

                // If we wish to hover after reaching the destination exactly, and if a flying mechanism is selected for the move to the destination exactly, then select hover mechanisms:
                if (hover && i == cnt2 && finish_position.X == 0 && finish_position.Y == 0 && finish_position.Z == 0)
                {
                    if (transit_t == TRANSIT_TYPE_FLY_FIELD)
                        transit_t = TRANSIT_TYPE_FLY_FIELD_THEN_HOVER;
                    else if (transit_t == TRANSIT_TYPE_FLY_CITY)
                        transit_t = TRANSIT_TYPE_FLY_CITY_THEN_HOVER;
                }
                // always_run turns every walking row into a run and leaves the other types
                // unchanged.
                if (always_run && transit_t == TRANSIT_TYPE_WALK) transit_t = TRANSIT_TYPE_RUN;
                add_edge_transit_to_list(g_current_region_dijkstra_info.vertices[nexthop_path[i].nexthop], transit_t);
            }
            // With a finish position, one more row runs from finish_vertex to that point with
            // finish_transit. Here hover wins over always_run: a walking finish transit stays a
            // walk when hover is set.
            if (finish_position.X != 0 || finish_position.Y != 0 || finish_position.Z != 0)
            {
                if (hover)
                {
                    if (finish_transit == TRANSIT_TYPE_FLY_FIELD)
                        finish_transit = TRANSIT_TYPE_FLY_FIELD_THEN_HOVER;
                    else if (finish_transit == TRANSIT_TYPE_FLY_CITY)
                        finish_transit = TRANSIT_TYPE_FLY_CITY_THEN_HOVER;
                }
                else if (always_run && finish_transit == TRANSIT_TYPE_WALK) finish_transit = TRANSIT_TYPE_RUN;
                add_edge_transit_to_list(finish_position, finish_transit);
            }
            g_final_turn = final_turn;
            g_final_turn_vector = final_turn_vector;

            // And start it when it's ready...
            if (lvDijkstraMove.Items.Count > 0)
            {
                // A move that is still running is stopped first, so its movement, trackers, timers
                // and teleport watch are cleared before the new list starts at row 0.
                if (g_command_in_progress)
                {
                    stop_dijkstra_transiting();
                }
                start_dijkstra_transiting();
            }
        }

        // *******************************************
        // The interesting part - all the "BLL" stuff.
        // *******************************************

        private void do_loadall_work(bool from_user_command, bool debug)
        {
            bool move_in_progress = this.g_command_in_progress;     // The load at start may come while a move runs; the move goes on after it.
            this.g_command_in_progress = true;

            string good_result = "";
            int good_count = 0;
            string bad_result = "";
            int bad_count = 0;
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + DIJKSTRA_FOLDER;
            try
            {
                // Only this avatar's files, named first.last.*.txt in lower case, are read from
                // the DijkstraMove folder under the user's application data. Each file loads on
                // its own, and one failing file does not stop the rest.
                string[] files = Directory.GetFiles(directory, g_instance.Client.Self.FirstName.ToLower() + "." + g_instance.Client.Self.LastName.ToLower() + ".*.txt");
                string region_name = "";
                foreach (string filename in files)
                {
                    string result = load_and_run_dijkstra(filename, debug, out region_name);
                    string[] load_fields = Regex.Split(result, DIJKSTRA_RETURN_DELIMETER);
                    if (load_fields[0] == "PASS")
                    {
                        // Region names are joined with '+'. Example:
                        // "PASS|DIJKSTRALOADALL|rega+regb|regc".
                        if (good_count > 0) good_result = good_result + "+";
                        good_result = good_result + region_name;
                        good_count++;
                    }
                    else
                    {
                        if (debug) speak_out("Failure on loadall element: [" + result + "]");
                        if (bad_count > 0) bad_result = bad_result + "+";
                        // A file that fails before its REGION line is listed as "***NOT_SET***".
                        bad_result = bad_result + region_name;
                        bad_count++;
                    }
                }
            }
            catch (Exception e)
            {
                if (from_user_command) dijkstra_feedback("FAIL|DIJKSTRALOADALL|System failure: " + e.Message, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                else speak_out("Failure on Dijkstra LoadAll: " + e.Message);
                this.g_command_in_progress = move_in_progress;
                return;
            }
            if (from_user_command)
                dijkstra_feedback("PASS|DIJKSTRALOADALL|" + good_result + "|" + bad_result, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
            this.g_command_in_progress = move_in_progress;
        }

        /// <summary>
        /// Replies PASS whether or not a move was running.
        /// </summary>
        private void process_dijkstra_stop_move(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function doesn't actually Process a DIJKSTRAMOVE - oh no! It just resets the whole state of the system, to get us back to sanity...
        // It used to be called DIJKSTRARESET, but the phrase STOPMOVE more accurately describes how the user will use this command.
        {
            // Do this first, so we don't give feedback on the wrong command
            if (g_command_in_progress)
            {
                stop_dijkstra_transiting();
            }
            // Now give our proper final feedback.
            dijkstra_feedback("PASS|STOPMOVE|STOPPED", our_channel, client_reply_key);
        }

        private void process_dijkstra_load_work(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function processes a DIJKSTRALOAD, does the math, and gets us ready to DIJKSTRAMOVE.
        {
            g_dijkstra_progress_channel = our_channel;
            g_dijkstra_progress_reply_key = client_reply_key;

            string file_name;
            try
            {
                string base_folder = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + DIJKSTRA_FOLDER);
                // GetFullPath resolves any ".." in the name, so the prefix test below sees the
                // real target. base_folder keeps its trailing backslash, so a sibling folder whose
                // name merely starts with "DijkstraMove" does not pass. Example: "..\other.txt"
                // resolves outside the folder and is refused.
                file_name = Path.GetFullPath(base_folder + sGrp[param_start].Trim());
                if (!file_name.StartsWith(base_folder, StringComparison.OrdinalIgnoreCase))
                {
                    dijkstra_feedback("FAIL|DIJKSTRALOAD||File name must be within the DijkstraMove folder.", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                    return;
                }
            }
            catch (Exception e)
            {
                dijkstra_feedback("FAIL|DIJKSTRALOAD||Bad file name: " + e.Message, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }
            // The second parameter must be present; "DEBUG" speaks every parsed line on the public
            // channel.
            bool debug = (sGrp[param_start + 1].Trim().ToUpper() == "DEBUG");
            string region_name = "";
            string result = load_and_run_dijkstra(file_name, debug, out region_name);

            string[] load_fields = Regex.Split(result, DIJKSTRA_RETURN_DELIMETER);
            if (load_fields[0] == "PASS") dijkstra_feedback("PASS|DIJKSTRALOAD|" + region_name, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
            else dijkstra_feedback("FAIL|DIJKSTRALOAD|" + region_name + "|" + result, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
        }

        private void process_dijkstra_region_vertex_count(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function is just to help out when we're debugging, the region_owner's instance finds out how many vertices the region that we're in has, so he can ROLEX if he wants, rather than VERTEXMOVE-ing over and over again.
        {
            string rgn_name = sGrp[param_start].Trim().ToLower();
            // Replies -1 when the region is not loaded, and otherwise the vertex count without the
            // unused index 0. Example: a file with VERTEXCOUNT|12 reports 12.
            dijkstra_feedback("PASS|REGIONVERTEXCOUNT|" + rgn_name + "|" + Convert.ToString(get_dijkstra_vertex_count_by_region(rgn_name)), our_channel, client_reply_key);
        }

        private void process_dijkstra_loadall_work(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function loads all of this avatar's dijkstra files from the DijkstraMove folder, and processes them, does the math, and gets us ready to DIJKSTRAMOVE.
        {
            bool debug = (sGrp[param_start].Trim().ToUpper() == "DEBUG");
            g_dijkstra_progress_channel = our_channel;
            g_dijkstra_progress_reply_key = client_reply_key;
            do_loadall_work(true, debug);
        }

        private void process_dijkstra_open_source_disclosure(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function does none of the transit stuff; it speaks out the notice required for the borrowed flight support code.
        {
            // 45 lines at one second each keep this handler busy for about 45 seconds. The PASS
            // reply is sent only after the last line.
            speak_out_paused("This also contains bits of flight support code whose concept has been");
            speak_out_paused("extracted from OpenSim for OpenCog, which is governed by the New BSD");
            speak_out_paused("License. (according to http://code.google.com/p/opensim4opencog/).");
            speak_out_paused("");
            speak_out_paused("The new BSD License requires indicating copyright owner and year.");
            speak_out_paused("This was not explicitly stated in the material the author of this");
            speak_out_paused("work could find on the web. His best guess is Jamie Q. Example as");
            speak_out_paused("the owner of the copyright, and the copyright year being 2007 or");
            speak_out_paused("2008, so I state that here, as my best guess.");
            speak_out_paused("");
            speak_out_paused("Copyright (c) 2007, Jamie Q. Example. (Organization: Google Summer of Code Project).");
            speak_out_paused("All rights reserved.");
            speak_out_paused("");
            speak_out_paused("Also, the following text is required to be given in the source");
            speak_out_paused("code and in the documentation:");
            speak_out_paused("BEGINNING OF THE REQUIRED TEXT FOR THE BSD LICENSE");
            speak_out_paused("");
            speak_out_paused("Redistribution and use in source and binary forms, with or without");
            speak_out_paused("modification, are permitted provided that the following conditions");
            speak_out_paused("are met:");
            speak_out_paused("");
            speak_out_paused("Redistributions of source code must retain the above copyright notice,");
            speak_out_paused("this list of conditions and the following disclaimer.");
            speak_out_paused("");
            speak_out_paused("Redistributions in binary form must reproduce the above copyright notice,");
            speak_out_paused("this list of conditions and the following disclaimer in the documentation");
            speak_out_paused("and/or other materials provided with the distribution.");
            speak_out_paused("");
            speak_out_paused("Neither the name of the Google Summer of Code Project nor the names of its");
            speak_out_paused("contributors may be used to endorse or promote products derived from this");
            speak_out_paused("software without specific prior written permission.");
            speak_out_paused("");
            speak_out_paused("THIS SOFTWARE IS PROVIDED BY THE COPYRIGHT HOLDERS AND CONTRIBUTORS \"AS IS\"");
            speak_out_paused("AND ANY EXPRESS OR IMPLIED WARRANTIES, INCLUDING, BUT NOT LIMITED TO, THE");
            speak_out_paused("IMPLIED WARRANTIES OF MERCHANTABILITY AND FITNESS FOR A PARTICULAR PURPOSE");
            speak_out_paused("ARE DISCLAIMED. IN NO EVENT SHALL THE COPYRIGHT HOLDER OR CONTRIBUTORS BE");
            speak_out_paused("LIABLE FOR ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL, EXEMPLARY, OR");
            speak_out_paused("CONSEQUENTIAL DAMAGES (INCLUDING, BUT NOT LIMITED TO, PROCUREMENT OF");
            speak_out_paused("SUBSTITUTE GOODS OR SERVICES; LOSS OF USE, DATA, OR PROFITS; OR BUSINESS");
            speak_out_paused("INTERRUPTION) HOWEVER CAUSED AND ON ANY THEORY OF LIABILITY, WHETHER IN");
            speak_out_paused("CONTRACT, STRICT LIABILITY, OR TORT (INCLUDING NEGLIGENCE OR OTHERWISE)");
            speak_out_paused("ARISING IN ANY WAY OUT OF THE USE OF THIS SOFTWARE, EVEN IF ADVISED OF");
            speak_out_paused("THE POSSIBILITY OF SUCH DAMAGE.");
            speak_out_paused("");
            speak_out_paused("END OF THE REQUIRED TEXT FOR THE BSD LICENSE");

            dijkstra_feedback("PASS|OPENSOURCEDISCLOSURE", our_channel, client_reply_key);
        }

        private void process_dijkstra_status(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        {
            // Count - 1 leaves out the null region. Example: two loaded regions make a list of 3
            // and report 2.
            dijkstra_feedback("PASS|STATUS|" + (g_command_in_progress ? "IN" : "NOT_IN") + "_PROGRESS|" + Convert.ToString(g_regions_dijkstra_info.Count - 1), our_channel, client_reply_key);
        }

        /// <summary>
        /// Shared checks for every move command. Vertices and transits are refused only when zero;
        /// the vertex upper bound is checked in setup_transit. A finish position must lie in 0 to
        /// 256, with 256 excluded, on every axis.
        /// </summary>
        private bool validate_move_params(int our_channel, OpenMetaverse.UUID client_reply_key,
                bool care_about_start_vertex, byte start_vertex,
                bool care_about_start_transit, byte start_transit,
                bool care_about_finish_vertex, byte finish_vertex,
                bool care_about_finish_transit, byte finish_transit,
                bool care_about_finish_position, Vector3 finish_position)
        // A whole lot of stuff that all the variations of DIJKSTRAMOVE have to do...
        {
            // Be sure to set our channel and client UUID
            g_dijkstra_progress_channel = our_channel;
            g_dijkstra_progress_reply_key = client_reply_key;

            // Make sure we've actually loaded a region...
            if (g_regions_dijkstra_info.Count == 1) // ...that doesn't count the "null regions" at the end of the list...
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|NO_REGIONS_LOADED", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return false;
            }

            // ...Also check to see if the region we're in has been loaded...
            if (!set_current_region_dijkstra_info_by_region(g_instance.Client.Network.CurrentSim.Name.ToLower()))
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|REGION_INFO_NOT_LOADED", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return false;
            }

            // ...None of the params that they specify that the care about can be 0, cause that represents their scrap value...
            if (care_about_start_vertex && start_vertex == VERTEX_NONE)
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|BAD_START_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return false;
            }
            if (care_about_start_transit && start_transit == TRANSIT_TYPE_NONE)
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|BAD_START_TRANSIT", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return false;
            }
            if (care_about_finish_vertex && finish_vertex == VERTEX_NONE)
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|BAD_FINISH_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return false;
            }
            if (care_about_finish_transit && finish_transit == TRANSIT_TYPE_NONE)
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|BAD_FINISH_TRANSIT", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return false;
            }

            // ...and if they care about finish position, it has to be good. The start position is forced to be our last one...
            if (care_about_finish_position &&
                (finish_position.X < 0 || finish_position.X >= 256 || finish_position.Y < 0 || finish_position.Y >= 256 || finish_position.Z < 0 || finish_position.Z >= 256))
            {
                dijkstra_feedback("FAIL|DIJKSTRAMOVE|BAD_FINISH_POSITION", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Options follow the fixed parameters in any order, and any unknown word fails the whole
        /// command. The out values are assigned first because C# requires them on every return,
        /// including FAIL.
        /// </summary>
        private string parse_options(ref string[] sGrp, int option_start, out bool hover, out bool always_run, out bool final_turn, out Vector3 final_turn_vector)
        // Process optional parameters that start at sGrp[option_start]. Returns "PASS" or "FAIL". No consistency checking yet.
        {
            hover = always_run = final_turn = false;
            final_turn_vector = g_zero_vector;

            int i = option_start;
            while (i < sGrp.Length)
            {
                switch (sGrp[i].Trim().ToUpper())
                {
                    case "HOVER-AT-END":
                        hover = true;
                        i++;
                        break;
                    case "ALWAYS-RUN":
                        always_run = true;
                        i++;
                        break;
                    case "FINAL-TURN":
                        // FINAL-TURN takes the next three fields as X, Y and Z. Example: at index
                        // 6, "FINAL-TURN|10|20|30" needs the array to reach index 9; anything
                        // shorter is refused.
                        if (i + 3 >= sGrp.Length) return "FAIL|DIJKSTRAMOVE|TOO_FEW_FIELDS_FOR_TURN_TOWARD_AT_END";
                        else
                        {
                            final_turn = true;
                            final_turn_vector.X = Convert.ToSingle(sGrp[i + 1].Trim());
                            final_turn_vector.Y = Convert.ToSingle(sGrp[i + 2].Trim());
                            final_turn_vector.Z = Convert.ToSingle(sGrp[i + 3].Trim());
                            // X and Y must lie in 0 to 256, with 256 excluded, and Z must not be
                            // negative; Z has no upper limit.
                            if (final_turn_vector.X < 0 || final_turn_vector.Y < 0 || final_turn_vector.Z < 0 || final_turn_vector.X >= 256 || final_turn_vector.Y >= 256) return "FAIL|DIJKSTRAMOVE|TURN_TOWARD_AT_END_X_Y_Z_NOT_WITHIN_RANGE";
                            i += 4;
                        }
                        break;
                    default:
                        return "FAIL|DIJKSTRAMOVE|UNKNOWN_OPTION";
                }
            }

            return "PASS";      // It's up to the caller to do consistency checking, and it's up to the caller to make sure the variables "parse_options" is supposed to set don't get set if this function fails.
        }

        /// <summary>
        /// Parameters: start transit, start vertex, finish vertex, then options. The move ends
        /// exactly at the finish vertex.
        /// </summary>
        private void process_dijkstra_move_start_vertex_work(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function processes a DIJKSTRAMOVESTARTVERTEX, and gets us ready to ROLEX, in fact executes it, using transit-mode as the colloquial name for edge-walking method.
        // sGrp indexes to first parm, not the command.
        {
            bool do_hover, do_always_run, do_final_turn;
            Vector3 final_turn_vector;
            string aok = parse_options(ref sGrp, param_start + 3, out do_hover, out do_always_run, out do_final_turn, out final_turn_vector);
            if (aok != "PASS")
            {
                dijkstra_feedback(aok, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }
            byte start_transit = transit_type_string_to_enumeration(sGrp[param_start], false);
            byte start_vertex = Convert.ToByte(sGrp[param_start + 1].Trim());
            byte finish_vertex = Convert.ToByte(sGrp[param_start + 2].Trim());

            if (validate_move_params(our_channel, client_reply_key, true, start_vertex, true, start_transit, true, finish_vertex, false, TRANSIT_TYPE_NONE, false, g_zero_vector))
            {
                setup_transit(do_hover, do_always_run, do_final_turn, final_turn_vector, start_vertex, start_transit, finish_vertex, TRANSIT_TYPE_NONE, g_zero_vector);
            }
        }

        /// <summary>
        /// Parameters: start transit, finish vertex, then options. The move starts at the vertex
        /// nearest the avatar's current position.
        /// </summary>
        private void process_dijkstra_move_vertex_work(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function processes a DIJKSTRAMOVE, and gets us ready to ROLEX, in fact executes it, using transit-mode as the colloquial name for edge-walking method. We start at the optimum vertex now rather than where we are.
        // sGrp indexes to first parm, not the command.
        {
            bool do_hover, do_always_run, do_final_turn;
            Vector3 final_turn_vector;
            string aok = parse_options(ref sGrp, param_start + 2, out do_hover, out do_always_run, out do_final_turn, out final_turn_vector);
            if (aok != "PASS")
            {
                dijkstra_feedback(aok, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }
            byte start_transit = transit_type_string_to_enumeration(sGrp[param_start], false);
            byte finish_vertex = Convert.ToByte(sGrp[param_start + 1].Trim());

            if (validate_move_params(our_channel, client_reply_key, false, VERTEX_NONE, true, start_transit, true, finish_vertex, false, TRANSIT_TYPE_NONE, false, g_zero_vector))
            {
                // Calculate the "start_vertex" the same way non-vertex-based move does. This will be the bullseye. Not as reliable, but hey, it's just the start...
                byte start_vertex = get_closest_vertex(g_instance.Client.Self.SimPosition);
                // VERTEX_NONE means the avatar's bounding area owns no vertex.
                if (start_vertex < VERTEX_NONE + 1)
                {
                    dijkstra_feedback("FAIL|DIJKSTRAMOVE|NO_GOOD_START_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                    return;
                }
                setup_transit(do_hover, do_always_run, do_final_turn, final_turn_vector, start_vertex, start_transit, finish_vertex, TRANSIT_TYPE_NONE, g_zero_vector);
            }
        }

        /// <summary>
        /// Parameters: start transit, finish transit, finish X, Y, Z, then options. The move starts
        /// at the vertex nearest the avatar, ends at the vertex nearest the point and then goes on
        /// to the point itself with the finish transit.
        /// </summary>
        private void process_dijkstra_move_position_work(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function processes a DIJKSTRAMOVE, and gets us ready to ROLEX, in fact executes it, using transit-mode as the colloquial name for edge-walking method.
        // We start at the optimum vertex now rather than where we are. We find the vertex nearest a specified point. We'll try to have one vertex in each bounding box.
        {
            bool do_hover, do_always_run, do_final_turn;
            Vector3 final_turn_vector;
            string aok = parse_options(ref sGrp, param_start + 5, out do_hover, out do_always_run, out do_final_turn, out final_turn_vector);
            if (aok != "PASS")
            {
                dijkstra_feedback(aok, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }
            byte start_transit = transit_type_string_to_enumeration(sGrp[param_start], false);
            byte finish_transit = transit_type_string_to_enumeration(sGrp[param_start + 1], false);
            Vector3 finish_position = new Vector3(Convert.ToSingle(sGrp[param_start + 2].Trim()), Convert.ToSingle(sGrp[param_start + 3].Trim()), Convert.ToSingle(sGrp[param_start + 4].Trim()));
            if (validate_move_params(our_channel, client_reply_key, false, VERTEX_NONE, true, start_transit, false, VERTEX_NONE, true, finish_transit, true, finish_position))
            {
                // Calculate the "start_vertex" the same way non-vertex-based move does. This will be the bullseye. Not as reliable, but hey, it's just the start...
                byte start_vertex = get_closest_vertex(g_instance.Client.Self.SimPosition);
                if (start_vertex == VERTEX_NONE)
                {
                    dijkstra_feedback("FAIL|DIJKSTRAMOVE|NO_GOOD_START_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                    return;
                }
                // Calculate the "finish_vertex" the same way non-vertex-based move does. This will be the bullseye.
                byte finish_vertex = get_closest_vertex(finish_position);
                if (finish_vertex == VERTEX_NONE)
                {
                    dijkstra_feedback("FAIL|DIJKSTRAMOVE|NO_GOOD_FINISH_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                    return;
                }
                setup_transit(do_hover, do_always_run, do_final_turn, final_turn_vector, start_vertex, start_transit, finish_vertex, finish_transit, finish_position);
            }
        }

        /// <summary>
        /// Parameters: start transit, start vertex, finish transit, finish X, Y, Z, then options.
        /// </summary>
        private void process_dijkstra_move_start_position_work(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function processes a DIJKSTRAMOVE, and gets us ready to ROLEX, in fact executes it, using transit-mode as the colloquial name for edge-walking method.
        // We start at the vertex that is closest to where the user is currently - not the vertex where we are RIGHT NOW.
        // sGrp indexes to first parm, not the command.
        {
            bool do_hover, do_always_run, do_final_turn;
            Vector3 final_turn_vector;
            string aok = parse_options(ref sGrp, param_start + 6, out do_hover, out do_always_run, out do_final_turn, out final_turn_vector);
            if (aok != "PASS")
            {
                dijkstra_feedback(aok, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }
            byte start_transit = transit_type_string_to_enumeration(sGrp[param_start], false);
            byte start_vertex = Convert.ToByte(sGrp[param_start + 1].Trim());
            byte finish_transit = transit_type_string_to_enumeration(sGrp[param_start + 2], false);
            Vector3 finish_position = new Vector3(Convert.ToSingle(sGrp[param_start + 3].Trim()), Convert.ToSingle(sGrp[param_start + 4].Trim()), Convert.ToSingle(sGrp[param_start + 5].Trim()));
            if (validate_move_params(our_channel, client_reply_key, true, start_vertex, true, start_transit, false, VERTEX_NONE, true, finish_transit, true, finish_position))
            {
                // Calculate the "finish_vertex" the same way non-vertex-based move does. This will be the bullseye.
                byte finish_vertex = get_closest_vertex(finish_position);
                if (finish_vertex == VERTEX_NONE)
                {
                    dijkstra_feedback("FAIL|DIJKSTRAMOVE|NO_GOOD_FINISH_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                    return;
                }
                setup_transit(do_hover, do_always_run, do_final_turn, final_turn_vector, start_vertex, start_transit, finish_vertex, finish_transit, finish_position);
            }
        }

        /// <summary>
        /// Parameters: start transit, X, Y, Z, then options. The point only picks the finish
        /// vertex: g_zero_vector is passed as the finish position, so the move ends at that vertex.
        /// </summary>
        private void process_dijkstra_move_closeto_work(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function processes a DIJKSTRAMOVECLOSETO, and gets us ready to ROLEX, in fact executes it, using transit-mode as the colloquial name for edge-walking method.
        // We start at the optimum vertex now (rather than where we are right now) and end at the optimal one nearest the point we specify.
        {
            bool hover, always_run, final_turn;
            Vector3 final_turn_vector;
            string aok = parse_options(ref sGrp, param_start + 4, out hover, out always_run, out final_turn, out final_turn_vector);
            if (aok != "PASS")
            {
                dijkstra_feedback(aok, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }
            Vector3 finish_position = new Vector3(Convert.ToSingle(sGrp[param_start + 1].Trim()), Convert.ToSingle(sGrp[param_start + 2].Trim()), Convert.ToSingle(sGrp[param_start + 3].Trim()));
            byte start_transit = transit_type_string_to_enumeration(sGrp[param_start], false);
            if (validate_move_params(our_channel, client_reply_key, false, VERTEX_NONE, true, start_transit, false, VERTEX_NONE, false, TRANSIT_TYPE_NONE, true, finish_position))
            {
                // Calculate the "start_vertex" the same way non-vertex-based move does. This will be the bullseye. Not as reliable, but hey, it's just the start...
                byte start_vertex = get_closest_vertex(g_instance.Client.Self.SimPosition);
                if (start_vertex == VERTEX_NONE)
                {
                    dijkstra_feedback("FAIL|DIJKSTRAMOVE|NO_GOOD_START_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                    return;
                }

                // Calculate the "finish_vertex" the same way non-vertex-based move does. This will be the bullseye.
                byte finish_vertex = get_closest_vertex(finish_position);
                if (finish_vertex == VERTEX_NONE)
                {
                    dijkstra_feedback("FAIL|DIJKSTRAMOVE|NO_GOOD_FINISH_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                    return;
                }
                setup_transit(hover, always_run, final_turn, final_turn_vector, start_vertex, start_transit, finish_vertex, TRANSIT_TYPE_NONE, g_zero_vector);
            }
        }

        /// <summary>
        /// Parameters: start transit, start vertex, X, Y, Z, then options. The move ends at the
        /// vertex nearest the point.
        /// </summary>
        private void process_dijkstra_move_start_closeto_work(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        // This function processes a DIJKSTRAMOVESTARTCLOSETO, and gets us ready to ROLEX, in fact executes it, using transit-mode as the colloquial name for edge-walking method. We start at the optimum vertex now rather than where we are.
        {
            bool hover, always_run, final_turn;
            Vector3 final_turn_vector;
            string aok = parse_options(ref sGrp, param_start + 5, out hover, out always_run, out final_turn, out final_turn_vector);
            if (aok != "PASS")
            {
                dijkstra_feedback(aok, g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }
            byte start_transit = transit_type_string_to_enumeration(sGrp[param_start], false);
            byte start_vertex = Convert.ToByte(sGrp[param_start + 1].Trim());
            Vector3 finish_position = new Vector3(Convert.ToSingle(sGrp[param_start + 2].Trim()), Convert.ToSingle(sGrp[param_start + 3].Trim()), Convert.ToSingle(sGrp[param_start + 4].Trim()));

            if (validate_move_params(our_channel, client_reply_key, true, start_vertex, true, start_transit, false, VERTEX_NONE, false, TRANSIT_TYPE_NONE, true, finish_position))
            {
                // Calculate the "finish_vertex" the same way non-vertex-based move does. This will be the bullseye.
                byte finish_vertex = get_closest_vertex(finish_position);
                if (finish_vertex == VERTEX_NONE)
                {
                    dijkstra_feedback("FAIL|DIJKSTRAMOVE|NO_GOOD_FINISH_VERTEX", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                    return;
                }
                setup_transit(hover, always_run, final_turn, final_turn_vector, start_vertex, start_transit, finish_vertex, TRANSIT_TYPE_NONE, g_zero_vector);
            }
        }
        private void process_dijkstra_im_remote_forward(int our_channel, OpenMetaverse.UUID client_reply_key, ref string[] sGrp, byte param_start)
        {
            int target_channel = Convert.ToInt32(sGrp[param_start]);
            // Only non-negative channels other than Int32.MaxValue are used, and nothing is said
            // while the avatar is in the region named in the second parameter. The remaining
            // fields are rejoined with '|' because the split removed those separators. Example:
            // "5|some region|hello|world" says "hello|world" on channel 5 from any other region.
            // No reply is sent either way.
            if (target_channel < 0 || target_channel == Int32.MaxValue || g_instance.Client.Network.CurrentSim.Name.ToLower() == sGrp[param_start + 1].ToLower())
                return;    // Don't let this go off to the debug channel (2147483647)... don't allow it as an avenue for simleak

            string output = "";
            for (int i = param_start + 2; i <= sGrp.GetUpperBound(0); i++)
            {
                if (i > param_start + 2) output = output + "|";
                output = output + sGrp[i];
            }
            g_instance.Client.Self.Chat(output, target_channel, OpenMetaverse.ChatType.Normal);

        }
        private void process_im(object sender, OpenMetaverse.InstantMessageEventArgs e)
         // Watch IMs for commands that we can do, interpret them if our command starts with signature "ned49b54-325d-123a-x33m".
        {
            // Don't process typing notifications - check this first to save tons of cycles
            switch (e.IM.Dialog)
            {
                // Typing notifications never carry a command, so they are dropped before the
                // split.
                case OpenMetaverse.InstantMessageDialog.StartTyping:
                case OpenMetaverse.InstantMessageDialog.StopTyping:
                    return;
            }
            
            // Try to parse out an IM version of a command: 
            char[] charParam = { '|' };
            // Field layout: 0 signature, 1 digest of the group password, 2 reply channel, 3 reply
            // UUID, 4 "FORCE" or anything else, 5 command, and 6 onward the command's parameters.
            // That is why every handler gets param_start 6.
            string[] sGrp = e.IM.Message.Split(charParam);          // receivedpw|int_param(here|outbound)|csv_of_command_and_parms
            string signature = sGrp[0].Trim();                      // Command starts with signature string?   ...First parse, to find out who we are, and see if this is "our IM dialog"
            if (signature != DIJKSTRA_CMDID) return;                // Doesn't appear to be for us, but maybe someone else can handle it...
            string digest = sGrp[1].Trim();
            // A wrong digest is dropped without any reply, the same as a message without the
            // signature.
            if (digest != get_md5())                                // That matched, but does the digest of our config file setting?
            {
                return;                                             // Wasn't for us...
            }

            int incoming_channel = Convert.ToInt32(sGrp[2].Trim());
            OpenMetaverse.UUID reply_key = (OpenMetaverse.UUID)sGrp[3].Trim();
            bool force = (sGrp[4].Trim().ToUpper() == "FORCE");
            string Cmd = sGrp[5].Trim().ToUpper();

            // Process the commands that are allowed to be received "while a movement command is in progress..."
            if (Cmd == "DIJKSTRASTATUS")
            {
                // These five commands are handled even while a move runs. None of them starts a
                // move or loads region files.
                process_dijkstra_status(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRAOPENSOURCEDISCLOSURE")
            {
                process_dijkstra_open_source_disclosure(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRAREGIONVERTEXCOUNT")
            {
                process_dijkstra_region_vertex_count(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRASTOPMOVE")   // Hmm. Was DIJKSTRARESET, but that's a terrible name that doesn't tell the user what it really does. Call it DIJKSTRASTOPMOVE.
            {
                process_dijkstra_stop_move(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRAIMREMOTEFORWARD")
            {
                process_dijkstra_im_remote_forward(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }

            // If a move command is currently in progress, don't let any new commands execute... unless we "FORCE" them...
            if (g_command_in_progress)
            {
                // FORCE stops the running move before the new command takes over. Without it the
                // new command is refused and the move goes on.
                if (force) stop_dijkstra_transiting();
                else
                {
                    dijkstra_feedback("FAIL|DIJKSTRA|COMMAND_ALREADY_IN_PROGRESS", incoming_channel, reply_key);
                    return;
                }
            }

            // Process these commands only if a dijkstramove command (any of these variations) is NOT in progress...
            if (Cmd == "DIJKSTRAMOVEVERTEX")
            {
                process_dijkstra_move_vertex_work(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRAMOVESTARTVERTEX")
            {
                process_dijkstra_move_start_vertex_work(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRAMOVEPOSITION")
            {
                process_dijkstra_move_position_work(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRAMOVESTARTPOSITION")
            {
                process_dijkstra_move_start_position_work(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRAMOVECLOSETO")
            {
                process_dijkstra_move_closeto_work(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRAMOVESTARTCLOSETO")
            {
                process_dijkstra_move_start_closeto_work(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRALOADALL")
            {
                process_dijkstra_loadall_work(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }
            if (Cmd == "DIJKSTRALOAD")
            {
                process_dijkstra_load_work(incoming_channel, reply_key, ref sGrp, 6);
                return;
            }

        }

        /// <summary>
        /// Called once a leg is within 2 m. Clearing g_active_command makes ground_tracker_work
        /// ignore updates still queued for the finished leg. The 60-second fallback is disarmed so
        /// it cannot teleport to a leg already reached.
        /// </summary>
        private void reached_this_legs_target()
        // yay, this leg done...
        {
            g_dijkstra_move_line++;                     // We have arrived at this one, and are moving to the next one on the list.
            if (g_active_command == DIJKSTRA_TRANSIT_COMMAND) stop_movement();
            g_active_command = "";
            next_move_timer.Enabled = true;
            next_move_timer.Start();
            edge_transit_timer.Enabled = false;
            edge_transit_timer.Stop();
        }

        /// <summary>
        /// On/off speed control with the forward flag. Farther than 20 m it holds about 3 m/s, from
        /// 2 to 20 m about 2 m/s, and inside 2 m it stops pushing and coasts.
        /// </summary>
        private void horizontal_flight()
        // Keeps the horizontal flight speed under control so we nail the leg.
        {
            bool makingChange = false;

            g_temp_v3 = g_instance.Client.Self.SimPosition;
            g_temp_v2.X = g_temp_v3.X;
            g_temp_v2.Y = g_temp_v3.Y;
            double distance = Vector2.Distance(g_temp_v2, g_current_dest_position2d);

            g_temp_v2.X = g_instance.Client.Self.Velocity.X;   // Ugly, ugly, ugly... <grin>
            g_temp_v2.Y = g_instance.Client.Self.Velocity.Y;   // horizontal velocity is more interesting than total velocity
            float speed = g_temp_v2.Length();

            if (distance >= 20)
            {
                if (speed < 3)
                {
                    g_instance.Client.Self.Movement.AtPos = true;
                    makingChange = true;
                }
                else if (speed > 3)
                {
                    g_instance.Client.Self.Movement.AtPos = false;
                    makingChange = true;
                }
            }
            else if (distance >= 2)
            {
                if (speed < 2)
                {
                    g_instance.Client.Self.Movement.AtPos = true;
                    makingChange = true;
                }
                else if (speed > 2)
                {
                    g_instance.Client.Self.Movement.AtPos = false;
                    makingChange = true;
                }
            }
            else
            {
                g_instance.Client.Self.Movement.AtPos = false;
                g_instance.Client.Self.Movement.AtNeg = false;
            }

            // If nothing was changed, the avatar is nearly still and it moved less than 0.5 m
            // since the last update, forward is switched on again so it cannot hang in place.
            if (!makingChange && speed < 1 && Math.Abs(distance - g_last_horizontal_flight_distance) < 0.5)
                g_instance.Client.Self.Movement.AtPos = true;    // The object is hovering and not moving

            g_last_horizontal_flight_distance = distance;     // set up distance for next trip
        }

        /// <summary>
        /// Both vertical flags are cleared first, so within 2 m of the target height nothing pushes
        /// up or down. From 30 m away it holds about 3 m/s either way. Between 2 and 30 m it climbs
        /// at 2 m/s but descends at only 1 m/s.
        /// </summary>
        private void vertical_flight()
        // Vertical counterpart of horizontal_flight.
        {
            g_instance.Client.Self.Movement.UpPos = false;
            g_instance.Client.Self.Movement.UpNeg = false;

            // Are we above or below it?
            g_temp_v3 = g_instance.Client.Self.SimPosition;
            float deltaZ;
            float currentSpeedZ = g_instance.Client.Self.Velocity.Z;

            if (g_current_transit_type == TRANSIT_TYPE_FLY_CITY || g_current_transit_type == TRANSIT_TYPE_FLY_CITY_THEN_HOVER)    // "Fly the City" works entirely differently than "Fly the Field" (the horizontal flight "leveling" algorithm above)
            {
                // Not "interpolated flight" - fly it straight up.
                deltaZ = g_current_dest_position3d.Z;      // Note: This doesn't change as a function of traveled path- it just heads "straight at it" altitude-wise.
            }
            else
            {
                g_temp_v2.X = g_temp_v3.X;
                g_temp_v2.Y = g_temp_v3.Y;
                double distance = Vector2.Distance(g_temp_v2, g_current_dest_position2d);
                // Field flight raises or lowers the target height in step with horizontal
                // progress. Example: start Z 20, destination Z 50, a leg length of 100 m and 40 m
                // still to go horizontally give 20 + 30 × (1 − 0.4) = 38. The remaining distance
                // is horizontal, while the leg length is 3-D.
                deltaZ = g_current_start_position3d.Z + Convert.ToSingle(g_starting_vertical_flight_distance * (1 - distance / g_current_leg_distance));
                if ((deltaZ > g_current_dest_position3d.Z && g_current_start_position3d.Z < g_current_dest_position3d.Z) || (deltaZ < g_current_dest_position3d.Z && g_current_start_position3d.Z > g_current_dest_position3d.Z)) deltaZ = g_current_dest_position3d.Z;   // We crossed over it?
            }
            float verticalDist = deltaZ - g_temp_v3.Z;

            if (verticalDist >= 30)
            {
                if (currentSpeedZ < 3)
                {
                    g_instance.Client.Self.Movement.UpPos = true;
                    return;
                }
                else if (currentSpeedZ > 3)
                {
                    g_instance.Client.Self.Movement.UpPos = false;
                    return;
                }
            }
            else if (verticalDist <= -30)
            {
                if (currentSpeedZ > -3)
                {
                    g_instance.Client.Self.Movement.UpNeg = true;
                    return;
                }
                else if (currentSpeedZ < -3)
                {
                    g_instance.Client.Self.Movement.UpNeg = false;
                    return;
                }
            }
            else if (verticalDist >= 2)
            {
                if (currentSpeedZ < 2)
                {
                    g_instance.Client.Self.Movement.UpPos = true;
                    return;
                }
                else if (currentSpeedZ > 2)
                {
                    g_instance.Client.Self.Movement.UpPos = false;
                    return;
                }
            }
            else if (verticalDist <= -2)
            {
                if (currentSpeedZ > -1)
                {
                    g_instance.Client.Self.Movement.UpNeg = true;
                    return;
                }
                else if (currentSpeedZ < -1)
                {
                    g_instance.Client.Self.Movement.UpNeg = false;
                    return;
                }
            }
        }

        private void flight_tracker_work()
        // Maintains "movement vector" to glide the AV to the target point in a flight mode.
        // Requires a "terse update" (somebody moved) to trigger it, no matter how minor the terse update is.
        {
            horizontal_flight();
            vertical_flight();

            if (g_instance.Client.Self.Movement.AtPos || g_instance.Client.Self.Movement.AtNeg ||
                g_instance.Client.Self.Movement.UpPos || g_instance.Client.Self.Movement.UpNeg)
            {
                g_instance.Client.Self.Movement.TurnToward(g_current_dest_position3d);
            }
            
            g_temp_v3 = g_instance.Client.Self.SimPosition;

            // SEE IF WE'RE AT THE END OF THE LINE YET>... (2 meters out is close "enough".)
            if (Vector3.Distance(g_current_dest_position3d, g_temp_v3) <= 2)
            {
                reached_this_legs_target();
            }
        }

        /// <summary>
        /// Terse updates may arrive off the form's thread. The cheap tests run first. Then the call
        /// is re-posted to the form's thread, and the work itself is posted once more, so it runs
        /// after messages already queued. Only updates for the current sim count, since positions
        /// are region-local. BeginInvoke throws when the form's handle is gone, and the update is
        /// then dropped.
        /// </summary>
        private void flight_tracker(object sender, TerseObjectUpdateEventArgs e)
        // flight_tracker sets up a movement vector to a target, recalculating it at each terse update so that we can move to a specified location very quickly, but not calculation-expensively.
        {
            if (!g_is_flight_tracking) return;
            if (g_current_dest_position3d.X < 0 && g_current_dest_position3d.Y < 0 && g_current_dest_position3d.Z < 0) return;
            if (e.Simulator != g_instance.Client.Network.CurrentSim) return;

            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { this.flight_tracker(sender, e); });
                return;
            }

            try
            {
                this.BeginInvoke((MethodInvoker)delegate() { this.flight_tracker_work(); });
            }
            catch { }

            return;
        }

        private void ground_tracker_work()
        // Just make us stop at an endpoint, for walk or run. We don't have to wriggle multiple-left/right-times like flying required.
        // Requires a "terse update" (somebody moved) to trigger it, no matter how minor the terse update is.
        {
            // Only a running TRANSIT row can end a leg, so queued updates cannot advance the list
            // twice or after a stop.
            if (g_active_command != DIJKSTRA_TRANSIT_COMMAND || !g_command_in_progress)
            {
                return;
            }

            if (Vector3.Distance(g_instance.Client.Self.SimPosition, g_current_dest_position3d) <= 2)
            {
                reached_this_legs_target();
            }
        }

        /// <summary>
        /// Same marshalling and early exits as flight_tracker.
        /// </summary>
        private void ground_tracker(object sender, TerseObjectUpdateEventArgs e)
        // Tracks an "edge" of a path, for ground path.
        {
            if (!g_is_ground_tracking) return;
            if (g_current_dest_position3d.X < 0 && g_current_dest_position3d.Y < 0 && g_current_dest_position3d.Z < 0) return;
            if (e.Simulator != g_instance.Client.Network.CurrentSim) return;

            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { this.ground_tracker(sender, e); });
                return;
            }

            try
            {
                this.BeginInvoke((MethodInvoker)delegate() { this.ground_tracker_work(); });
            }
            catch { }

            return;
        }
    
        private void next_move_timer_tick(object sender, EventArgs e)
        // Initially, next_move_timer.enabled = false. It is false at all times when there isn't an active dijkstramove command.
        // However, our start_dijkstra_transiting enables it to get it going...
        // We don't want this running all the time... just on an as-needed basis, that's why...
        // Here is where we start tracking, with the flag, and turn off the movement, and adjust the flag.
        {
            // Past the last row the move is finished: everything is stopped, the optional final
            // turn is made and the caller gets PASS|DIJKSTRAMOVE|FINISH.
            if (g_dijkstra_move_line >= lvDijkstraMove.Items.Count)
            {
                stop_dijkstra_transiting();     // We just finished it, so make sure everything stops...
                if (g_final_turn)
                {
                    g_instance.Client.Self.Movement.TurnToward(g_final_turn_vector);    // Do our final turn, since we're supposed to.
                    g_final_turn = false;                                               // Don't do it again, not that running this timer again once we're past the end of the work list would let it happen.
                    // Note that the parser already guaranteed the three magic numbers are within range.
                }
                g_final_turn_vector = g_zero_vector;
                dijkstra_feedback("PASS|DIJKSTRAMOVE|FINISH", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                return;
            }

            // We've already spun up timer.enabled, so if we error-out here, we must reset timer.enabled to true ourselves, by hand, so we just won't update the "last move" stuff if there's an error.
            lvDijkstraMove.Items[g_dijkstra_move_line].Selected = true;
            lvDijkstraMove.Items[g_dijkstra_move_line].EnsureVisible();
            // g_active_command keeps the row's own case, while the switch below lower-cases it. A
            // row must say DIJKSTRA_TRANSIT_COMMAND exactly for stop_movement and
            // ground_tracker_work to recognise it as a transit.
            g_active_command = lvDijkstraMove.Items[g_dijkstra_move_line].Text;

            switch (g_active_command.ToLower())
            {
                case "transit":
                    try
                    {
                        string[] Parms = lvDijkstraMove.Items[g_dijkstra_move_line].SubItems[1].Text.Trim().Split(',');
                        // A three-field vector followed by a comma followed by a transit type.
                        Vector3 destination = new Vector3(
                             Convert.ToSingle(Parms[0].Trim()),
                             Convert.ToSingle(Parms[1].Trim()),
                             Convert.ToSingle(Parms[2].Trim())
                            );
                        byte transit_type = transit_type_string_to_enumeration(Parms[3], true);
                        if (transit_type == TRANSIT_TYPE_NONE)
                        {
                            speak_out("Unknown transit type in movement list; assuming walking");
                            transit_type = TRANSIT_TYPE_WALK;
                        }

                        g_current_transit_type = transit_type;

                        // We don't rely on the ground tracker for teleporting; stop_movement leaves teleport legs alone.
                        stop_movement();

                        // Start and destination are taken fresh for every leg. vertical_flight
                        // interpolates between them, and horizontal_flight measures against the
                        // 2-D copies.
                        g_current_dest_position3d = destination;
                        g_current_dest_position2d.X = g_current_dest_position3d.X;
                        g_current_dest_position2d.Y = g_current_dest_position3d.Y;
                        g_current_start_position3d = g_instance.Client.Self.SimPosition;
                        g_current_start_position2d.X = g_current_start_position3d.X;
                        g_current_start_position2d.Y = g_current_start_position3d.Y;
                        g_current_leg_distance = Vector3.Distance(g_current_start_position3d, g_current_dest_position3d);
                        g_starting_vertical_flight_distance = g_current_dest_position3d.Z - g_current_start_position3d.Z;

                        // Do a movement initialization...
                        g_instance.Client.Self.Movement.TurnToward(g_current_dest_position3d);
                        // g_is_flying changes only here. This comes after stop_movement has used
                        // the previous leg's value and before start_movement picks the tracker
                        // from it.
                        switch (g_current_transit_type)
                        {
                            case TRANSIT_TYPE_RUN:
                                g_instance.Client.Self.Movement.Fly = false;
                                g_instance.Client.Self.Fly(false);
                                g_instance.Client.Self.Movement.AlwaysRun = true;
                                g_is_flying = false;
                                break;
                            case TRANSIT_TYPE_FLY_CITY:
                            case TRANSIT_TYPE_FLY_FIELD:
                            case TRANSIT_TYPE_FLY_CITY_THEN_HOVER:
                            case TRANSIT_TYPE_FLY_FIELD_THEN_HOVER:
                                g_instance.Client.Self.Movement.Fly = true;
                                g_instance.Client.Self.Fly(true);
                                g_instance.Client.Self.Movement.AlwaysRun = false;
                                g_is_flying = true;
                                break;
                            default:
                                g_instance.Client.Self.Movement.Fly = false;
                                g_instance.Client.Self.Fly(false);
                                g_instance.Client.Self.Movement.AlwaysRun = false;
                                g_is_flying = false;
                                break;
                        }
                        start_movement(destination);
                        // Don't do this NEXT move set until the edge transit has been finished. Stop the timer here...
                        next_move_timer.Stop();
                        next_move_timer.Enabled = false;
                        // And start up the edge-transit timer...
                        if (g_current_transit_type != TRANSIT_TYPE_TELEPORT)   // Allow 60 seconds for somebody to complete an edge-transit.
                            edge_transit_timer.Interval = EDGE_TRANSIT_TIMER_INTERVAL;
                        else     // Allow little-to-no time before the teleport.
                            edge_transit_timer.Interval = EDGE_TRANSIT_TIMER_INTERVAL_FOR_TELEPORT;
                        // Teleport legs never move in start_movement. The 100 ms expiry teleports
                        // them through edge_transit_timer_tick. Other legs get 60 s before the
                        // same teleport is used as a fallback.
                        edge_transit_timer.Start();
                        edge_transit_timer.Enabled = true;
                    }
                    catch (Exception e1)
                    {
                        Logger.Log("DijkstraMove: " + e1.Message, Helpers.LogLevel.Error);
                        // A row that cannot be parsed or started is logged and skipped, and the
                        // timer resumes with the next row.
                        g_dijkstra_move_line++;
                        next_move_timer.Start();
                        next_move_timer.Enabled = true;
                    }
                    break;

                case "say":
                    try
                    {
                        // The parameter is "channel;text", and only the text up to the next ';' is
                        // said. say and turnto rows leave the timer running, so the next row
                        // follows on the next 100 ms tick.
                        string[] Parms = lvDijkstraMove.Items[g_dijkstra_move_line].SubItems[1].Text.Split(';');
                        int chan = Convert.ToInt32(Parms[0]);
                        g_instance.Client.Self.Chat(Parms[1], chan, OpenMetaverse.ChatType.Normal);
                        g_dijkstra_move_line++;
                    }
                    catch (Exception e2)
                    {
                        Logger.Log("DijkstraMove: " + e2.Message, Helpers.LogLevel.Error);
                        g_dijkstra_move_line++;
                    }
                    break;

                case "turnto":
                    try
                    {
                        string[] Parms = lvDijkstraMove.Items[g_dijkstra_move_line].SubItems[1].Text.Trim().Split(',');
                        Vector3 destination = new Vector3(
                             Convert.ToSingle(Parms[0].Trim()),
                             Convert.ToSingle(Parms[1].Trim()),
                             Convert.ToSingle(Parms[2].Trim())
                            );
                        g_instance.Client.Self.Movement.TurnToward(destination);
                        g_dijkstra_move_line++;
                    }
                    catch (Exception e2)
                    {
                        Logger.Log("DijkstraMove: " + e2.Message, Helpers.LogLevel.Error);
                        g_dijkstra_move_line++;
                    }
                    break;

                default:
                    break;
            }
        }

        private void initial_loadfiles_timer_tick(object sender, EventArgs e)
        // at 10 seconds, stop the initial "Load-All" timer and process all the database files, then disarm ourselves for all time...
        {
            // Stopped first so the load at start happens only once.
            initial_loadfiles_timer.Stop();
            initial_loadfiles_timer.Enabled = false;
            do_loadall_work(false, false);
        }

        private void edge_transit_timer_tick(object sender, EventArgs e)
        // Once the edge timer expires without the leg being finished, we give ourselves a TP to the leg's destination.
        {
            try
            {
                // You have to complete the edge transit in less than (60) seconds...
                edge_transit_timer.Stop();
                edge_transit_timer.Enabled = false;
                // Copied before stop_movement, because for non-teleport legs stop_movement sets
                // g_current_dest_position3d to -1 on every axis.
                Vector3 tp_vector = new Vector3(g_current_dest_position3d.X, g_current_dest_position3d.Y, g_current_dest_position3d.Z);
                next_move_timer.Stop();
                next_move_timer.Enabled = false;

                stop_movement();

                // (TP_status_changed fires off when we TP...)
                g_instance.Netcom.TeleportStatusChanged -= this.tp_status_changed;      // Watch once, even if an earlier try left us watching.
                g_instance.Netcom.TeleportStatusChanged += this.tp_status_changed;      // We watch to see if we've arrived, or if we failed, by using this.
                // Teleports to the leg's destination in the current sim. tp_status_changed then
                // decides whether to advance, retry or give up.
                g_instance.Netcom.Teleport(g_instance.Client.Network.CurrentSim.Name, tp_vector);
            }
            catch (Exception e1)
            {
                OpenMetaverse.Logger.Log("DijkstraMove: " + e1.Message, OpenMetaverse.Helpers.LogLevel.Error);
                // If the teleport cannot be started, this row is skipped and the list resumes.
                g_dijkstra_move_line++;
                next_move_timer.Start();
                next_move_timer.Enabled = true;
            }
        }

        private void tp_status_changed(object sender, OpenMetaverse.TeleportEventArgs e)
        // Event handling function used to (1) detect we did not yet arrive, and (2) detect that we DID
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate() { this.tp_status_changed(sender, e); });
                return;
            }

            // If we can't get there after enough tries, stop.
            try
            {
                switch (e.Status)
                {
                    case OpenMetaverse.TeleportStatus.Failed:
                        // A failed teleport below the limit restarts next_move_timer without
                        // advancing, so the same row runs again with its own transit type. With
                        // DIJKSTRA_TP_RETRY_COUNT at 3, the third failure ends the move.
                        if (++g_tp_retry_count >= DIJKSTRA_TP_RETRY_COUNT)
                        {
                            g_tp_retry_count = 0;      // The next move starts its tries from zero.
                            stop_dijkstra_transiting();
                            dijkstra_feedback("FAIL|DIJKSTRAMOVE|CANNOT_REACH_ENDPOINT", g_dijkstra_progress_channel, g_dijkstra_progress_reply_key);
                            g_instance.Netcom.TeleportStatusChanged -= this.tp_status_changed;
                            return;                    // This move is over: don't start the move timer again.
                        }
                        break;

                    case OpenMetaverse.TeleportStatus.Finished:
                        g_tp_retry_count = 0;      // Reset fail counter ZERO
                        g_dijkstra_move_line++;     // No problem, keep moving.
                        g_instance.Netcom.TeleportStatusChanged -= this.tp_status_changed;      // We are detected as having arrived, stop watching.
                        break;

                    case OpenMetaverse.TeleportStatus.Start:
                    case OpenMetaverse.TeleportStatus.Progress:
                        return;                    // Still on its way: wait for it to finish or fail before moving on.
                }
                // Every status other than Start and Progress reaches this line, including statuses
                // not listed above, and restarts the list. Only Finished advances the row.
                next_move_timer.Start();        // Process any further movement!!
                next_move_timer.Enabled = true;
            }
            catch { }
            return;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        // Disarm the trackers and stop watching for teleports and IMs.
        {
            stop_tracking();
            g_instance.Netcom.TeleportStatusChanged -= this.tp_status_changed;
            // A new delegate removes the one added in Form1_Load, because delegates compare equal
            // by target and method.
            g_instance.Netcom.InstantMessageReceived -= new EventHandler<OpenMetaverse.InstantMessageEventArgs>(this.process_im);
        }
    }
}
