/*
 * Checks the rules the jobs rest on: which IMs get any answer, how a region file is checked, how
 * the start vertex and each leg's transit are chosen, and when a move is refused. Each fact drives
 * a fresh Plugin through IMs and reads the whispered answers, the window's legs (x,y,z,transit)
 * and the avatar's position.
 */
using System.IO;
using System.Linq;
using OpenMetaverse;
using Xunit;

// The rules and error paths that the jobs rest on.
public class RuleTests
{
    [Fact]
    public void Ims_without_the_signature_or_with_another_digest_get_no_answer()
    {
        using (var p = new Plugin())
        {
            // The first IM changes the text before the digest and the second only the digest's
            // last character, so both parts must match for any answer.
            p.Instance.Netcom.ReceiveInstantMessage(Plugin.Signature.Replace("ned49b54", "aaaaaaaa") + "|5|11111111-2222-3333-4444-555555555555|x|DIJKSTRASTATUS");
            p.Instance.Netcom.ReceiveInstantMessage("ned49b54-325d-123a-x33m|5ebe2294ecd0e0f08eab7690d2a6ee6a|5|11111111-2222-3333-4444-555555555555|x|DIJKSTRASTATUS");
            p.Pump(300);
            Assert.Equal("", p.Said);
        }
    }

    /// <summary>
    /// Each row breaks one rule and the FAIL answer carries its message: VERTEXCOUNT|1 fails since
    /// a count must lie above 1 and below 255, VERTEX|3 is out of range for a count of 2, and the
    /// box from 200 to 210 holds neither vertex.
    /// </summary>
    [Theory]
    [InlineData("VERTEXCOUNT|2\nREGION|R", "REGION|region-name must be first line")]
    [InlineData("REGION|R\nVERTEXCOUNT|1", "VERTEXCOUNT must be greater than 1 and less than 255.")]
    [InlineData("REGION|R\nVERTEXCOUNT|3\nVERTEX|1|1|1|1\nVERTEX|2|2|2|2\nEDGE|1|2", "Insufficient VERTEX lines to match VERTEXCOUNT.")]
    [InlineData("REGION|R\nVERTEXCOUNT|2\nVERTEX|1|1|1|1\nVERTEX|3|2|2|2", "Bad VERTEX number of 3.")]
    [InlineData("REGION|R\nVERTEXCOUNT|2\nVERTEX|1|1|1|1\nVERTEX|2|2|2|2\nEDGE|2|2", "The two vertices cannot be the same with a EDGE command.")]
    [InlineData("REGION|R\nVERTEXCOUNT|2\nVERTEX|1|1|1|1\nVERTEX|2|2|2|2\nUNIPATH|1|2|swim", "Transit type must be walk, run, flyfield, flycity, or teleport.")]
    [InlineData("REGION|R\nVERTEXCOUNT|2\nVERTEX|1|1|1|1\nVERTEX|2|2|2|2", "Need to have at least one EDGE or UNIEDGE.")]
    [InlineData("REGION|R\nVERTEXCOUNT|2\nVERTEX|1|1|1|1\nVERTEX|2|2|2|2\nBOUNDING_BOX|200|200|0|210|210|50\nEDGE|1|2", "There is no vertex in bounding area #1")]
    [InlineData("REGION|R\nVERTEXCOUNT|3\nVERTEX|1|1|1|1\nVERTEX|2|2|2|2\nVERTEX|3|3|3|3\nEDGE|1|2\nUNIEDGE|3|1", "There are unreachable vertices")]
    public void Load_fails_a_bad_region_file_with_its_reason(string file, string reason)
    {
        using (var p = new Plugin())
        {
            p.Write("bad.txt", file.Split('\n'));
            Assert.Contains(reason, p.Ask("DIJKSTRALOAD|bad.txt|x", "FAIL|DIJKSTRALOAD|"));
            p.Ask("DIJKSTRASTATUS", "PASS|STATUS|NOT_IN_PROGRESS|0");
        }
    }

    [Fact]
    public void Load_refuses_a_file_outside_the_DijkstraMove_folder()
    {
        using (var p = new Plugin())
        {
            // The file really exists one folder up, so the refusal rests on the name alone; the
            // region field of the answer stays empty.
            File.WriteAllLines(Path.Combine(p.Folder, "..", "routes.txt"), Plugin.Routes);
            p.Ask("DIJKSTRALOAD|../routes.txt|x", "FAIL|DIJKSTRALOAD||File name must be within the DijkstraMove folder.");
        }
    }

    [Fact]
    public void A_uniedge_is_not_walked_backwards_and_each_leg_takes_its_edges_transit()
    {
        // The avatar starts on vertex 2, and UNIEDGE 1-2 runs only from 1 to 2, so the way to 1 is
        // 2-3-1, about 13.4 m, instead of the 6 m edge.
        using (var p = Plugin.Loaded(106, 100, 22, "REGION|Test Region", "VERTEXCOUNT|3", "VERTEX|1|100|100|22", "VERTEX|2|106|100|22", "VERTEX|3|103|106|22",
                              "UNIEDGE|1|2|flycity", "EDGE|2|3|run", "UNIPATH|3|1|teleport"))
        {
            p.Send("DIJKSTRAMOVEVERTEX|walk|1");
            p.Pump(100);
            // The leg to the start vertex takes the move's transit, walk; the later legs take the
            // transit written on their edges, and UNIPATH, like UNIEDGE, runs one way.
            Assert.Equal(new[] { "106,100,22,walk", "103,106,22,run", "100,100,22,teleport" }, p.Legs);
        }
    }

    // Vertex 1 stands outside every area; 2 in a box, 3 in a cylinder, 4 in a triangle inside a bigger box that holds 5.
    [Theory]
    [InlineData(104, 100, "113,100,22")]
    [InlineData(100, 103.5, "100,112,22")]
    [InlineData(95, 100, "87,100,22")]
    public void The_start_vertex_is_the_nearest_in_the_smallest_area_around_the_avatar(float x, float y, string start)
    {
        // The first box gives its corners high to low in x and z and still holds (104,100), so the
        // legs start at vertex 2, 9 m off, though vertex 1 is 4 m off; at (100,103.5) vertex 3,
        // 8.5 m off, wins over vertex 1 at 3.5 m; at (95,100) the triangle and the big box both
        // hold the avatar and vertex 4, while vertex 1, 5 m off, lies outside both.
        using (var p = Plugin.Loaded(x, y, 22, "REGION|Test Region", "VERTEXCOUNT|5", "VERTEX|1|100|100|22", "VERTEX|2|113|100|22", "VERTEX|3|100|112|22",
                              "VERTEX|4|87|100|22", "VERTEX|5|82|92|22", "BOUNDING_BOX|115|95|50|103|105|0", "BOUNDING_CYLINDER|100|108|0|50|10",
                              "BOUNDING_BOX|80|90|0|99|110|50", "BOUNDING_TRIANGLE|84|94|0|84|106|50|96|100",
                              "EDGE|1|2", "EDGE|1|3", "EDGE|1|4", "EDGE|1|5"))
        {
            p.Send("DIJKSTRAMOVEVERTEX|walk|1");
            p.Pump(100);
            Assert.Equal(start + ",walk", p.Legs.First());
        }
    }

    // The avatar stands on vertex 1 of Plugin.Routes.
    [Theory]
    [InlineData("DIJKSTRAMOVESTARTVERTEX|run|4|2", "100,112,22,run 106,106,22,walk 106,100,22,walk")]
    [InlineData("DIJKSTRAMOVEPOSITION|walk|flyfield|107|101|22", "100,100,22,walk 106,100,22,walk 107,101,22,flyfield")]
    [InlineData("DIJKSTRAMOVESTARTPOSITION|walk|4|run|101|113|22", "100,112,22,walk 101,113,22,run")]
    [InlineData("DIJKSTRAMOVECLOSETO|walk|105|107|22", "100,100,22,walk 106,100,22,walk 106,106,22,walk")]
    [InlineData("DIJKSTRAMOVESTARTCLOSETO|walk|2|99|111|22", "106,100,22,walk 106,106,22,walk 100,112,22,walk")]
    [InlineData("DIJKSTRAMOVEPOSITION|walk|walk|107|101|22|ALWAYS-RUN", "100,100,22,run 106,100,22,run 107,101,22,run")]
    [InlineData("DIJKSTRAMOVEPOSITION|walk|flyfield|107|101|22|HOVER-AT-END", "100,100,22,walk 106,100,22,walk 107,101,22,flyfield-then-hover")]
    public void Each_move_form_picks_its_start_finish_and_legs(string command, string legs)
    {
        // Worked cases: STARTVERTEX starts at 4 and reaches 2 by 4-3-2, about 14.5 m, not 4-1-2,
        // 18 m; POSITION goes on from vertex 2, the nearest, to the point with its finish transit;
        // CLOSETO stops at vertex 3, the nearest vertex, not at the point; ALWAYS-RUN makes every
        // leg run, even the finish; HOVER-AT-END marks only the last leg.
        using (var p = Plugin.Loaded())
        {
            p.Send(command);
            p.Pump(100);
            Assert.Equal(legs, string.Join(" ", p.Legs));
        }
    }

    [Fact]
    public void Final_turn_turns_the_avatar_toward_the_point_at_the_end()
    {
        using (var p = Plugin.Loaded())
        {
            p.Send("DIJKSTRAMOVEVERTEX|walk|2|FINAL-TURN|100|150|22");
            p.Await("PASS|DIJKSTRAMOVE|FINISH", 8);
            Vector3 before = p.Position;
            // The move ends at vertex 2 (106,100,22) and the point lies 50 m north, 6 m west;
            // flying forward by hand for 500 ms then shows the facing.
            p.Instance.Client.Self.Movement.Fly = true;
            p.Instance.Client.Self.Movement.AtPos = true;
            p.Pump(500);
            Assert.True(p.Position.Y - before.Y > 1, "the avatar faces north, toward the point");
        }
    }

    [Fact]
    public void A_bad_move_fails_with_its_reason()
    {
        using (var p = new Plugin())
        {
            p.Ask("DIJKSTRAMOVEVERTEX|walk|3", "FAIL|DIJKSTRAMOVE|NO_REGIONS_LOADED");
            p.Write("other.txt", new[] { "REGION|Other Region" }.Concat(Plugin.Routes.Skip(1)).ToArray());
            p.Ask("DIJKSTRALOAD|other.txt|x", "PASS|DIJKSTRALOAD|other region");
            p.Ask("DIJKSTRAMOVEVERTEX|walk|3", "FAIL|DIJKSTRAMOVE|REGION_INFO_NOT_LOADED");
            p.Write("routes.txt", Plugin.Routes);
            p.Ask("DIJKSTRALOAD|routes.txt|x", "PASS|DIJKSTRALOAD|test region");
            p.Ask("DIJKSTRAMOVEVERTEX|swim|3", "FAIL|DIJKSTRAMOVE|BAD_START_TRANSIT");
            p.Ask("DIJKSTRAMOVEPOSITION|walk|walk|300|100|22", "FAIL|DIJKSTRAMOVE|BAD_FINISH_POSITION");
            p.Ask("DIJKSTRAMOVEVERTEX|walk|3|SPIN", "FAIL|DIJKSTRAMOVE|UNKNOWN_OPTION");
            p.Ask("DIJKSTRAMOVEVERTEX|walk|3|FINAL-TURN|1|2", "FAIL|DIJKSTRAMOVE|TOO_FEW_FIELDS_FOR_TURN_TOWARD_AT_END");
            p.Ask("DIJKSTRASTATUS", "PASS|STATUS|NOT_IN_PROGRESS|2");
        }
    }

    [Theory]
    [InlineData("flyfield", "", "flyfield")]
    [InlineData("flycity", "|HOVER-AT-END", "flycity-then-hover")]
    public void A_flying_leg_flies_to_its_vertex(string transit, string option, string leg)
    {
        using (var p = Plugin.Loaded(100, 100, 22, "REGION|Test Region", "VERTEXCOUNT|2", "VERTEX|1|100|100|22", "VERTEX|2|110|100|28", "EDGE|1|2|" + transit))
        {
            p.Send("DIJKSTRAMOVEVERTEX|walk|2" + option);
            for (int i = 0; i < 100 && !p.Instance.Client.Self.Movement.Fly; i++) p.Pump(20);
            Assert.True(p.Instance.Client.Self.Movement.Fly);
            Assert.Equal("110,100,28," + leg, p.Legs.Last());
            p.Await("PASS|DIJKSTRAMOVE|FINISH", 8);
            Assert.InRange(Vector3.Distance(p.Position, new Vector3(110, 100, 28)), 0, 2);
            // Fly goes off when the move ends unless HOVER-AT-END was given.
            Assert.Equal(option != "", p.Instance.Client.Self.Movement.Fly);
            Assert.DoesNotContain("Unknown transit type", p.Said);
        }
    }

    [Fact]
    public void A_teleport_leg_teleports_and_three_failed_teleports_end_the_move()
    {
        using (var p = Plugin.Loaded(100, 100, 22, "REGION|Test Region", "VERTEXCOUNT|4", "VERTEX|1|100|100|22", "VERTEX|2|150|100|22", "VERTEX|3|300|100|22",
                              "VERTEX|4|100|106|22", "EDGE|1|2|teleport", "EDGE|2|3|teleport", "EDGE|1|4"))
        {
            p.Send("DIJKSTRAMOVEVERTEX|walk|2");
            // SLNetCom ends a teleport a quarter second after it starts, so the 50 m teleport leg
            // finishes well within 2 s.
            p.Await("PASS|DIJKSTRAMOVE|FINISH", 2);
            Assert.Equal(new Vector3(150, 100, 22), p.Position);
            // Vertex 3 at x 300 lies outside the region, so each teleport there fails, and the
            // move gives up with CANNOT_REACH_ENDPOINT.
            p.Send("DIJKSTRAMOVEVERTEX|walk|3");
            p.Await("FAIL|DIJKSTRAMOVE|CANNOT_REACH_ENDPOINT", 3);
            Assert.Equal(150, p.Position.X);
            p.Pump(1000);
            // With zero seconds Await checks the unheard lines once and throws, so no second
            // failure came in the extra second.
            Assert.Throws<System.TimeoutException>(() => p.Await("CANNOT_REACH_ENDPOINT", 0));
            p.Send("DIJKSTRAMOVEVERTEX|walk|4");
            p.Await("PASS|DIJKSTRAMOVE|FINISH", 5);
            Assert.InRange(Vector3.Distance(p.Position, new Vector3(100, 106, 22)), 0, 2);
        }
    }

    [Fact]
    public void A_second_move_fails_while_one_runs_unless_it_is_forced()
    {
        using (var p = Plugin.Loaded())
        {
            p.Send("DIJKSTRAMOVEVERTEX|walk|3");
            p.Ask("DIJKSTRAMOVEVERTEX|walk|4", "FAIL|DIJKSTRA|COMMAND_ALREADY_IN_PROGRESS");
            // The field before the command is the force flag, x unless given; FORCE lets this move
            // take over, as the end at vertex 4 shows.
            p.Send("DIJKSTRAMOVEVERTEX|walk|4", "FORCE");
            p.Await("PASS|DIJKSTRAMOVE|FINISH", 8);
            Assert.InRange(Vector3.Distance(p.Position, new Vector3(100, 112, 22)), 0, 2);
        }
    }
}
