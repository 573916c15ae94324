/*
 * Drives each animated element built by CinematicAnimator through PlayerLoop.Run and checks the
 * resulting inline styles and child lists rather than anything rendered. The helpers read
 * children, bar heights, label texts and left/top positions straight from element.style, so most
 * checks depend on the animator writing those style values. LongestStall advances in 16 ms steps
 * and measures how long a moving element keeps one position, which is how the dwell tests see
 * packets pausing at nodes. Each test builds its element, runs the loop for a set time, then
 * compares snapshots taken before and after.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static CinematicUIAnimation.CinematicAnimator;

namespace CinematicUIAnimation.Tests
{
    public class VisualTests
    {
        /// <summary>
        /// Copies the current children into a new list by index, so a snapshot stays fixed even
        /// when later ticks add or remove children.
        /// </summary>
        private static List<VisualElement> Children(VisualElement element) => Enumerable.Range(0, element.childCount).Select(i => element[i]).ToList();

        private static float[] Heights(VisualElement element) => Children(element).Select(child => child.style.height.value.value).ToArray();

        /// <summary>
        /// Casts every child to Label, so it throws InvalidCastException if the container holds any
        /// other element type.
        /// </summary>
        private static string[] Texts(VisualElement element) => Children(element).Select(child => ((Label)child).text).ToArray();

        /// <summary>
        /// Builds the position from inline left and top only, in that order as x and y.
        /// </summary>
        private static Vector2 Position(VisualElement element) => new Vector2(element.style.left.value.value, element.style.top.value.value);

        /// <summary>
        /// Runs frames one at a time and returns the most frames in a row that the element stood
        /// still while in the tree.
        /// </summary>
        private static (int frames, Vector2 at) LongestStall(VisualElement element, int frames)
        {
            // Holds the longest run and where it happened; an element that never stands still
            // returns zero frames and the default position.
            var longest = (frames: 0, at: default(Vector2));
            var run = 0;
            var last = Position(element);
            for (int i = 0; i < frames; i++)
            {
                // Each step is one 16 ms frame, so a run of n frames is roughly n × 16 ms standing
                // still.
                PlayerLoop.Run(0.016f);
                // Stops once the element is detached, so frames after a packet finishes cannot
                // count as a stall.
                if (element.parent == null) break;
                // Unity's Vector2 == compares within a tiny tolerance; the first unchanged frame
                // makes run 1, so k unchanged frames after arriving report k.
                run = Position(element) == last ? run + 1 : 0;
                last = Position(element);
                // Only a strictly longer run replaces the record, so ties keep the earliest stall
                // and its position.
                if (run > longest.frames) longest = (run, last);
            }
            return longest;
        }

        [Fact]
        public void SpectralWaveformBarsMoveWithinRangeAndTaper()
        {
            // The last argument turns on tapering, which is why the outer bars at indices 0 and 8
            // must stay near the 2 px floor below.
            var wave = CreateSpectralWaveform(9, default, 30f, true);
            Assert.Equal(9, wave.childCount);
            PlayerLoop.Run(0.016f);
            var first = Heights(wave);
            PlayerLoop.Run(0.064f);
            var second = Heights(wave);
            // A second snapshot 64 ms later must differ, showing the bars keep animating rather
            // than being set once at creation.
            Assert.NotEqual(first, second);
            Assert.All(second, height => Assert.InRange(height, 2f, 30f));
            Assert.InRange(second[0], 2f, 4f);
            Assert.InRange(second[8], 2f, 4f);
        }

        [Fact]
        public void WaveformBarsMoveWithinRange()
        {
            var wave = CreateWaveform(6, default, 20f);
            PlayerLoop.Run(0.016f);
            var first = Heights(wave);
            PlayerLoop.Run(0.096f);
            Assert.NotEqual(first, Heights(wave));
            // Without tapering every bar is checked against the same range, with a 4 px floor
            // instead of 2.
            Assert.All(Heights(wave), height => Assert.InRange(height, 4f, 20f));
        }

        [Fact]
        public void PulseGraphIsRebuiltEachTick()
        {
            var graph = CreatePulseGraph();
            PlayerLoop.Run(0.016f);
            Assert.Equal(39, graph.childCount);
            var segment = graph[0];
            PlayerLoop.Run(0.048f);
            Assert.Equal(39, graph.childCount);
            // The count is unchanged but the kept segment has no parent, so the graph replaces its
            // children each tick instead of moving them.
            Assert.Null(segment.parent);
        }

        [Fact]
        public void RadarArmTurnsFourDegreesATick()
        {
            var radar = CreateCircularRadar();
            PlayerLoop.Run(0.016f);
            Assert.Equal(4f, radar[0].style.rotate.value.angle.value);
            PlayerLoop.Run(0.048f);
            // 4 degrees after the first run and 8 after 48 ms more, so rotation accumulates from
            // tick to tick.
            Assert.Equal(8f, radar[0].style.rotate.value.angle.value);
        }

        [Fact]
        public void MatrixRainCharactersAppearFadeAndGo()
        {
            var rain = CreateMatrixRain(100f, 100f, 15);
            Assert.Equal(7, rain.childCount);
            PlayerLoop.Run(0.5f);
            // Takes the first column that has spawned more than one character and keeps its first
            // label as the oldest.
            var oldest = (Label)Children(rain).First(column => column.childCount > 1)[0];
            PlayerLoop.Run(3f);
            Assert.Null(oldest.parent);
            // The detached label keeps the alpha it had at removal, so a value between 0.05 and
            // 0.1 shows characters fade before they go.
            Assert.InRange(oldest.style.color.value.a, 0.05f, 0.1f);
        }

        [Fact]
        public void DataStreamShowsHexOrBinaryLines()
        {
            var hex = CreateDataStream();
            // binary: true switches lines from eight hex bytes to four 4-bit groups, as the two
            // patterns below check.
            var binary = CreateDataStream(binary: true);
            Assert.Equal(8, hex.childCount);
            var before = Texts(hex);
            PlayerLoop.Run(1f);
            Assert.NotEqual(before, Texts(hex));
            Assert.All(Texts(hex), text => Assert.Matches("^[0-9A-F]{2}( [0-9A-F]{2}){7}$", text));
            Assert.All(Texts(binary), text => Assert.Matches("^[01]{4}( [01]{4}){3}$", text));
        }

        [Fact]
        public void FirewallGridColoursEachCell()
        {
            var secure = new Color(0.1f, 0.6f, 0.2f);
            var colours = new[] { secure, new Color(1f, 0.8f, 0.1f), new Color(1f, 0.2f, 0.1f) };
            var grid = CreateFirewallGrid(10, 10);
            Assert.Equal(10, grid.childCount);
            PlayerLoop.Run(0.016f);
            // Flattens ten rows of ten cells into one list of 100 background colours.
            var cells = Children(grid).SelectMany(Children).Select(cell => cell.style.backgroundColor.value).ToList();
            Assert.Equal(100, cells.Count);
            Assert.All(cells, colour => Assert.Contains(colour, colours));
            // At least one non-secure cell is required, so an all-green grid fails.
            Assert.Contains(cells, colour => colour != secure);
        }

        [Fact]
        public void EncryptionRingsTurnAtTheirOwnSpeeds()
        {
            var wheel = CreateEncryptionWheel();
            PlayerLoop.Run(0.064f);
            PlayerLoop.Run(0.016f);
            // After 80 ms in all, the angles 4, -6 and 3 show each ring has its own step and the
            // middle ring turns the other way.
            Assert.Equal(new[] { 4f, -6f, 3f }, Children(wheel).Select(ring => ring.style.rotate.value.angle.value));
        }

        [Fact]
        public void PortScannerScrollsLinesUpWithTheirColours()
        {
            var colours = new Dictionary<string, Color>
            {
                ["OPEN"] = new Color(0.2f, 1f, 0.3f),
                ["CLOSED"] = new Color(0.5f, 0.5f, 0.5f),
                ["FILTERED"] = new Color(1f, 0.8f, 0.2f),
                ["TIMEOUT"] = new Color(1f, 0.3f, 0.2f),
            };
            var scanner = CreatePortScanner(150f, 3);
            PlayerLoop.Run(0.016f);
            // The newest line sits at the last index, 2; child 0 is skipped by the colour check
            // below.
            var firstLine = ((Label)scanner[2]).text;
            Assert.Matches("^:    1 (OPEN|CLOSED|FILTERED|TIMEOUT)$", firstLine);
            PlayerLoop.Run(0.08f);
            // After 80 ms the first line has moved up to index 1 and the port counter reached 2,
            // so new lines enter at the bottom.
            Assert.Equal(firstLine, ((Label)scanner[1]).text);
            Assert.Matches("^:    2 ", ((Label)scanner[2]).text);
            foreach (var line in Children(scanner).Skip(1).Cast<Label>())
            {
                // The status word is the last space-separated token and selects the colour the
                // line must carry.
                Assert.Equal(colours[line.text.Split(' ').Last()], line.style.color.value);
            }
        }

        [Fact]
        public void ScanLineMovesDownAndWrapsAboveTheTop()
        {
            var parent = new VisualElement();
            parent.style.height = 10;
            var line = CreateScanLine(parent, default, 4f, 2f);
            Assert.Same(line, parent[0]);
            PlayerLoop.Run(0.032f);
            Assert.Equal(8f, line.style.top.value.value);
            PlayerLoop.Run(0.016f);
            // From top 8 in a 10 px parent, one more tick places the line at -2, above the top
            // edge, rather than past the bottom.
            Assert.Equal(-2f, line.style.top.value.value);
        }

        [Fact]
        public void NetworkMapPlacesNodesAndRunsPackets()
        {
            var nodes = new List<NetworkNode>
            {
                new NetworkNode { Id = "db", Label = "Records", Type = NetworkNodeType.Database },
                new NetworkNode { Id = "gw", Label = "Gateway", Type = NetworkNodeType.Gateway },
                new NetworkNode { Id = "srv", Label = "Mail", Type = NetworkNodeType.Server },
                new NetworkNode { Id = "ws", Label = "Desk", Type = NetworkNodeType.Workstation },
            };
            // The test expects the first packet within 112 ms even though the interval is 0.6 s.
            var map = CreateNetworkMap(nodes, 600f, 300f, new NetworkMapConfig { PacketInterval = 0.6f, PacketSpeed = 2000f });
            // A spine from the gateway to the last column, three branches, then the four nodes.
            Assert.Equal(8, map.childCount);
            // Child 0 is the spine, half the 600 px map width; each branch is 80 px wide.
            Assert.Equal(300f, map[0].style.width.value.value);
            Assert.All(Children(map).Skip(1).Take(3), branch => Assert.Equal(80f, branch.style.width.value.value));
            var placed = Children(map).Skip(4).ToList();
            // Clients are taken in type order, two to a column: server and workstation, then database.
            Assert.Equal(new[] { new Vector2(330f, 50f), new Vector2(30f, 130f), new Vector2(180f, 50f), new Vector2(180f, 210f) }, placed.Select(Position));
            // Each node's first child holds the glyph label and its second child is the name
            // label; glyphs follow the list's type order.
            Assert.Equal(new[] { "⬡", "◎", "▣", "▢" }, placed.Select(node => ((Label)node[0][0]).text));
            // Names come back in input order, so nodes are added in list order even though their
            // positions follow type order.
            Assert.Equal(nodes.Select(node => node.Label), placed.Select(node => ((Label)node[1]).text));

            PlayerLoop.Run(0.112f);
            Assert.Equal(9, map.childCount);
            var packet = map[8];
            var spawned = Position(packet);
            PlayerLoop.Run(0.032f);
            Assert.NotEqual(spawned, Position(packet));
            PlayerLoop.Run(0.3f);
            // After 300 ms more the packet has been removed, so packets detach themselves once
            // they finish.
            Assert.Null(packet.parent);
        }

        [Fact]
        public void NetworkMapWithoutAGatewaySendsNoPackets()
        {
            var nodes = new List<NetworkNode> { new NetworkNode { Id = "a", Label = "A", Type = NetworkNodeType.Server } };
            var map = CreateNetworkMap(nodes, 600f, 300f, new NetworkMapConfig { PacketInterval = 0.1f });
            // With a single server the only child is that node at the first client slot, and no
            // spine or branch is drawn.
            Assert.Equal(new Vector2(30f, 50f), Position(map[0]));
            PlayerLoop.Run(0.5f);
            // Half a second at a 0.1 s interval still leaves one child, since there is no gateway
            // to start packets from.
            Assert.Equal(1, map.childCount);
        }

        [Fact]
        public void MeshPacketsDwellAtTheJunction()
        {
            var config = new NetworkTraceConfig { BurstInterval = 1f, PacketsPerBurst = 1, PacketSpeed = 2000f, NodeDwellTime = 0.2f };
            var mesh = CreateNetworkMesh(4, 300f, 90f, config);
            // The trunk, three branches and four nodes.
            Assert.Equal(8, mesh.childCount);
            PlayerLoop.Run(0.512f);
            // After 512 ms one burst has added a single packet as child 8.
            Assert.Equal(9, mesh.childCount);
            var packet = mesh[8];
            Assert.Contains(packet.style.backgroundColor.value, new[] { config.RequestColor, config.ResponseColor });

            var stall = LongestStall(packet, 40);
            // NodeDwellTime 0.2 s is about 12.5 frames of 16 ms, hence 11 to 14 still frames.
            Assert.InRange(stall.frames, 11, 14);
            // The stall is at the junction, half of the 90 px height, shifted by the same 3 px
            // packet offset seen in the trace test.
            Assert.Equal(45f - 3f, stall.at.y);
            Assert.Null(packet.parent);
        }

        [Fact]
        public void MeshPacketsPassTheJunctionWhenDwellIsOff()
        {
            var config = new NetworkTraceConfig { BurstInterval = 1f, PacketsPerBurst = 1, PacketSpeed = 2000f, EnableNodeDwell = false };
            var mesh = CreateNetworkMesh(4, 300f, 90f, config);
            PlayerLoop.Run(0.512f);
            // With dwell off, at most one repeated frame is tolerated anywhere on the path.
            Assert.True(LongestStall(mesh[8], 20).frames <= 1);
        }

        [Fact]
        public void TracePacketsRunBothWaysPausingAtInteriorNodes()
        {
            var path = new List<Vector2> { new Vector2(0f, 0f), new Vector2(100f, 0f), new Vector2(100f, 100f) };
            var trace = CreateNetworkTrace(path, new NetworkTraceConfig { BurstInterval = 2f, PacketsPerBurst = 1, PacketSpeed = 1000f, NodeDwellTime = 0.1f });
            // Two segments and three nodes.
            Assert.Equal(5, trace.childCount);
            var middle = trace[3];
            // 2.032 s passes the 2 s burst interval; one burst adds a forward and a backward
            // packet as children 5 and 6.
            PlayerLoop.Run(2.032f);
            Assert.Equal(7, trace.childCount);
            var forward = trace[5];
            var backward = trace[6];

            var pulsed = false;
            // Polls every frame until the middle node is seen at scale 1.5, since the final check
            // only sees the colour the pulse ends on.
            middle.schedule.Execute(() => pulsed |= middle.style.scale.value.value.x == 1.5f).Every(0).Until(() => pulsed);
            var stall = LongestStall(forward, 40);
            Assert.True(stall.frames >= 2);
            // The forward packet halts at the middle point (100, 0) shifted by 3 px on each axis.
            Assert.Equal(new Vector2(97f, -3f), stall.at);
            Assert.True(pulsed);
            PlayerLoop.Run(0.5f);
            Assert.Null(forward.parent);
            Assert.Null(backward.parent);
            // Both packets pulse the middle node within 150 ms; each pulse ends on the node colour.
            Assert.All(new[] { trace[2], middle, trace[4] }, node => Assert.Equal(new NetworkTraceConfig().NodeColor, node.style.backgroundColor.value));
        }

        [Fact]
        public void OneWayTraceSendsOnlyForwardPackets()
        {
            var path = new List<Vector2> { new Vector2(0f, 0f), new Vector2(100f, 0f) };
            var trace = CreateNetworkTrace(path, new NetworkTraceConfig { BurstInterval = 0.1f, PacketsPerBurst = 2, Bidirectional = false });
            PlayerLoop.Run(0.112f);
            // One segment, two nodes and the two packets of a single one-way burst make five
            // children.
            Assert.Equal(5, trace.childCount);
        }

        [Fact]
        public void PacketTraceLoopsEvenlySpacedPackets()
        {
            var path = new List<Vector2> { new Vector2(0f, 0f), new Vector2(300f, 0f) };
            // Three packets at speed 100 share a 300 px segment.
            var trace = CreatePacketTrace(path, default, default, 100f, 3);
            PlayerLoop.Run(2f);
            // Packets 3 to 5 follow the segment and the two nodes; each is centred 4 px left of its point.
            var spots = Children(trace).Skip(3).Select(packet => packet.style.left.value.value + 4f).OrderBy(x => x).ToList();
            Assert.Equal(3, spots.Count);
            // Neighbouring packets must be 100 px apart within two decimal places, a third of the
            // segment length.
            Assert.Equal(100f, spots[1] - spots[0], 2);
            Assert.Equal(100f, spots[2] - spots[1], 2);
        }
    }
}
