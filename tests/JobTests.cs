/*
 * Runs each job the plug-in answers over instant messages, one fact a job, and checks the answers
 * the avatar whispers, the legs the window lists, where the avatar ends up and what the host
 * hears. Plugin.Ask and Await wait for a chat line holding given text and count every line up to
 * it as heard, so a later wait matches only newer chat.
 */
using System.Linq;
using System.Windows.Forms;
using OpenMetaverse;
using Xunit;

// One test a job, each through the plug-in as METAbolt starts it.
public class JobTests
{
    [Fact]
    public void Start_opens_the_window_and_tells_the_host()
    {
        using (var p = new Plugin())
        {
            p.Pump(100);
            Assert.True(p.Window.Visible);
            Assert.Equal("DijkstraMove V2.0", p.Window.Text);
            // Exactly one status reaches the host within the first 100 ms: the plug-in's name.
            Assert.Equal(new[] { "DijkstraMove" }, p.Statuses);
        }
    }

    [Fact]
    public void The_avatars_region_files_load_by_themselves_after_ten_seconds()
    {
        using (var p = new Plugin())
        {
            p.Write("ada.lovelace.routes.txt", Plugin.Routes.Select(line => line.Replace("Test Region", "Gull Island")).ToArray());
            p.Write("someone.else.routes.txt", Plugin.Routes);
            // Both region files already sit in the folder, yet none is loaded before ten seconds
            // pass.
            p.Ask("DIJKSTRASTATUS", "PASS|STATUS|NOT_IN_PROGRESS|0");
            // A move that runs while they load goes on to its end.
            p.Write("routes.txt", Plugin.Routes);
            p.Ask("DIJKSTRALOAD|routes.txt|x", "PASS|DIJKSTRALOAD");
            // 8 s here plus up to 6 s for the move spans the ten-second mark, so the files load
            // while the avatar walks.
            p.Pump(8000);
            p.Send("DIJKSTRAMOVEVERTEX|walk|3");
            p.Await("PASS|DIJKSTRAMOVE|FINISH", 6);
            // Two regions: test region from routes.txt and gull island from the avatar's own
            // ada.lovelace file.
            p.Ask("DIJKSTRASTATUS", "PASS|STATUS|NOT_IN_PROGRESS|2");
        }
    }

    [Fact]
    public void Load_answers_with_the_regions_name()
    {
        using (var p = new Plugin())
        {
            p.Write("routes.txt", Plugin.Routes);
            p.Ask("DIJKSTRALOAD|routes.txt|x", Plugin.Reply + "PASS|DIJKSTRALOAD|test region");
            // A reload that fails, on a vertex it can't reach or on a bad line, leaves the region as it was.
            p.Write("unreachable.txt", "REGION|Test Region", "VERTEXCOUNT|2", "VERTEX|1|100|100|22", "VERTEX|2|106|100|22", "UNIEDGE|2|1");
            p.Write("bad-edge.txt", Plugin.Routes.Concat(new[] { "EDGE|1|9" }).ToArray());
            // Each failed load is followed by a move on the old graph; unreachable.txt's only
            // UNIEDGE runs from 2 to 1, leaving vertex 2 no way in, yet the move to 2 finishes.
            foreach (var (file, vertex) in new[] { ("unreachable.txt", 2), ("bad-edge.txt", 1) })
            {
                p.Ask("DIJKSTRALOAD|" + file + "|x", "FAIL|DIJKSTRALOAD|test region");
                p.Ask("DIJKSTRAMOVEVERTEX|walk|" + vertex, "PASS|DIJKSTRAMOVE|FINISH");
            }
            p.Ask("DIJKSTRALOAD|routes.txt|x", "PASS|DIJKSTRALOAD");
            p.Ask("DIJKSTRASTATUS", "PASS|STATUS|NOT_IN_PROGRESS|1");
        }
    }

    [Fact]
    public void Loadall_lists_the_good_and_the_bad_regions()
    {
        using (var p = new Plugin())
        {
            p.Write("ada.lovelace.good.txt", Plugin.Routes);
            p.Write("ada.lovelace.bad.txt", "REGION|Broken", "VERTEXCOUNT|1");
            // The good file's region comes first, then the broken one, both in lower case;
            // VERTEXCOUNT|1 is what breaks it.
            p.Ask("DIJKSTRALOADALL|x", Plugin.Reply + "PASS|DIJKSTRALOADALL|test region|broken");
        }
    }

    [Fact]
    public void Status_tells_whether_a_move_runs_and_how_many_regions_are_loaded()
    {
        using (var p = new Plugin())
        {
            p.Write("routes.txt", Plugin.Routes);
            p.Ask("DIJKSTRASTATUS", Plugin.Reply + "PASS|STATUS|NOT_IN_PROGRESS|0");
            p.Ask("DIJKSTRALOAD|routes.txt|x", "PASS|DIJKSTRALOAD");
            p.Send("DIJKSTRAMOVEVERTEX|walk|3");
            p.Ask("DIJKSTRASTATUS", Plugin.Reply + "PASS|STATUS|IN_PROGRESS|1");
        }
    }

    [Fact]
    public void Region_vertex_count_of_a_loaded_region_and_of_an_unknown_one()
    {
        using (var p = Plugin.Loaded())
        {
            p.Ask("DIJKSTRAREGIONVERTEXCOUNT|Test Region", Plugin.Reply + "PASS|REGIONVERTEXCOUNT|test region|4");
            p.Ask("DIJKSTRAREGIONVERTEXCOUNT|Elsewhere", Plugin.Reply + "PASS|REGIONVERTEXCOUNT|elsewhere|-1");
        }
    }

    [Fact]
    public void Move_walks_the_shortest_path_leg_by_leg_to_the_vertex()
    {
        using (var p = Plugin.Loaded())
        {
            p.Send("DIJKSTRAMOVEVERTEX|walk|3");
            p.Pump(100);
            // The first leg goes to vertex 1, where the avatar stands, and the rest follow 1-2-3;
            // each leg reads x,y,z,transit.
            Assert.Equal(new[] { "100,100,22,walk", "106,100,22,walk", "106,106,22,walk" }, p.Legs);
            p.Await(Plugin.Reply + "PASS|DIJKSTRAMOVE|FINISH", 9);
            Assert.InRange(Vector3.Distance(p.Position, new Vector3(106, 106, 22)), 0, 2);
        }
    }

    [Fact]
    public void Stopmove_stops_the_avatar()
    {
        using (var p = Plugin.Loaded())
        {
            p.Send("DIJKSTRAMOVEVERTEX|walk|3");
            p.Pump(1000);
            p.Ask("DIJKSTRASTOPMOVE", Plugin.Reply + "PASS|STOPMOVE|STOPPED");
            Vector3 stopped = p.Position;
            p.Pump(500);
            // The position holds for another 500 ms, so the avatar itself stopped, not only the
            // move's bookkeeping.
            Assert.Equal(stopped, p.Position);
            p.Ask("DIJKSTRASTATUS", "PASS|STATUS|NOT_IN_PROGRESS|1");
            Assert.DoesNotContain("FINISH", p.Said);
        }
    }

    [Fact]
    public void Open_source_disclosure_says_the_notice_on_public_chat()
    {
        using (var p = new Plugin())
        {
            p.Send("DIJKSTRAOPENSOURCEDISCLOSURE");
            p.Await("Normal on channel 0: Redistribution and use in source and binary forms", 60);
            p.Await("Normal on channel 0: END OF THE REQUIRED TEXT FOR THE BSD LICENSE", 60);
            // The answer comes only after the notice, whispered on channel 5, the channel
            // Plugin.Send writes into its IMs.
            p.Await("Whisper on channel 5: " + Plugin.Reply + "PASS|OPENSOURCEDISCLOSURE", 5);
        }
    }

    [Fact]
    public void Im_remote_forward_says_the_text_unless_the_region_is_the_avatars_own()
    {
        using (var p = new Plugin())
        {
            // The fields are channel, region and text; naming the avatar's own region says
            // nothing.
            p.Send("DIJKSTRAIMREMOTEFORWARD|7|Test Region|not|sent");
            p.Send("DIJKSTRAIMREMOTEFORWARD|-3|Other Region|not|sent");
            p.Send("DIJKSTRAIMREMOTEFORWARD|7|Other Region|hello|there");
            Assert.Equal("Normal on channel 7: hello|there", p.Await("Normal on channel 7: "));
            p.Pump(200);
            Assert.DoesNotContain("sent", p.Said);
        }
    }

    [Fact]
    public void Closing_the_window_stops_listening_for_ims()
    {
        using (var p = new Plugin())
        {
            p.Window.Close();
            // With the window open this status request would get an answer; closed, nothing at all
            // is said.
            p.Send("DIJKSTRASTATUS");
            p.Pump(300);
            Assert.Equal("", p.Said);
        }
    }
}
