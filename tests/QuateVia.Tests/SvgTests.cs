using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// SVGGrapho reads an SVG file's outlines (through the SVG reader stand-in) and draws each as a
    /// line, centred on the file and scaled by its longer side.
    /// </summary>
    public class SvgTests
    {
        public SvgTests()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
        }

        const string Svg =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"200\" height=\"100\">" +
            "<path d=\"M 0 0 L 200 0 L 200 100 Z\"/>" +
            "<polyline points=\"100,50 150,50\"/>" +
            "</svg>";

        [Fact]
        public void SvgGraphoDrawsEachOutlineOfTheFile()
        {
            var go = new GameObject("Svg");
            var grapho = go.AddComponent<SVGGrapho>();
            grapho.SVGFile = new TextAsset(Svg);

            Engine.Step(2);

            // The triangle (closed) and the open two-point line.
            Assert.Equal(5, grapho.Points.Count);
            Assert.Equal(2, go.transform.childCount);

            var triangle = go.transform.GetChild(0).GetComponent<LineRenderer>();
            Assert.Equal(4, triangle.positionCount);
            // (200, 0) in a 200 x 100 file: x (200 - 100) / 200 = 0.5, y (0 - 50) / -200 = 0.25, times 100.
            Vector3 corner = triangle.GetPosition(1);
            Assert.Equal(50f, corner.x, 3);
            Assert.Equal(25f, corner.y, 3);
            // The closed outline ends on its first point.
            Assert.Equal(triangle.GetPosition(0).x, triangle.GetPosition(3).x, 3);

            var line = go.transform.GetChild(1).GetComponent<LineRenderer>();
            Assert.Equal(2, line.positionCount);
            Assert.Equal(0f, line.GetPosition(0).x, 3);
            Assert.Equal(25f, line.GetPosition(1).x, 3);
        }
    }
}
