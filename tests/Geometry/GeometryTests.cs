/*
 * Unit tests for the SysaLix geometry helpers, each computing a result from small hand-made
 * figures whose answer can be worked out by hand. The checks cover angles, vector operations,
 * distances, intersections, parallel and fitted lines, areas and circles, point and polygon
 * positions, and a change of coordinate frame. Doubles are compared to 6 decimal places, while
 * PointF overloads often use 4 or 5 because they work in single precision.
 */
using System.Drawing;
using SysaLix.Geometry;
using Xunit;

namespace Tests.SysaLixGeometry
{
    public class GeometryTests
    {
        [Fact]
        public void AnglesAreSignedIn2DAndUnsignedIn3D()
        {
            // The 2D angle is signed: turning from (1,0) to (0,1) gives +90 and the reverse gives
            // -90. The 3D overload gives +90 for the reversed pair too, so it is unsigned.
            Assert.Equal(90, AngleUtility.GetAngle4Vector(new Vector2D(1, 0), new Vector2D(0, 1)), 6);
            Assert.Equal(-90, AngleUtility.GetAngle4Vector(new Vector2D(0, 1), new Vector2D(1, 0)), 6);
            Assert.Equal(90, AngleUtility.GetAngle4Vector(new Vector3D(0, 1, 0), new Vector3D(1, 0, 0)), 6);
            Assert.Equal(45, AngleUtility.GetAngle4Lines(2, 0, 3, 3), 6);
        }

        [Fact]
        public void VectorsRotateCounterClockwiseAndCross()
        {
            double x = 1, y = 0;
            // The coordinates are rotated in place through the ref arguments, with the angle in
            // degrees: (1,0) by 90 becomes (0,1), which is counterclockwise.
            VectorUtility.RotateVector(ref x, ref y, 90);
            Assert.Equal(0, x, 6);
            Assert.Equal(1, y, 6);
            // The scalar 2D cross product is x1*y2 - y1*x2 = 1*1 - 0*0 = 1.
            Assert.Equal(1, VectorUtility.CrossProduct(1, 0, 0, 1), 6);
            Assert.Equal(new Vector3D(0, 0, 1), VectorUtility.CrossProduct(new Vector3D(1, 0, 0), new Vector3D(0, 1, 0)));
            // Normalize reports success through its return value and writes the unit vector to the
            // out argument: (3,4) has length 5, so X = 3/5 = 0.6.
            Assert.True(VectorUtility.Normalize(new Vector2D(3, 4), out var n));
            Assert.Equal(0.6, n.X, 6);
        }

        [Fact]
        public void DistancesToPointsSegmentsAndLines()
        {
            var a = new PointLF(0, 0); var b = new PointLF(4, 0);
            Assert.Equal(5, DistanceUtility.GetDistance4Point2Point(a, new PointLF(3, 4)), 6);
            // The perpendicular foot (7,0) lies past the segment's end (4,0), so the segment
            // distance falls back to that end: sqrt(3² + 4²) = 5.
            Assert.Equal(5, DistanceUtility.GetDistance4Point2LineSegment(new PointLF(7, 4), a, b), 6);
            // The infinite line through the same two points keeps the foot (7,0), so the distance
            // is the height 4, and the pedal point is returned as (7,0).
            Assert.Equal(4, DistanceUtility.GetDistance4Point2Line(new PointLF(7, 4), a, b), 6);
            Assert.Equal(4, DistanceUtility.GetDistanceAndPedal4Point2Line(new PointLF(7, 4), a, b, out PointLF pedal), 6);
            Assert.Equal(7, pedal.X, 6);
            Assert.Equal(0, pedal.Y, 6);
        }

        [Fact]
        public void IntersectionsRespectSegmentAndRayBounds()
        {
            var p = new PointLF(0, 0); var q = new PointLF(2, 2);
            // The two diagonals of the square from (0,0) to (2,2) cross at (1,1).
            Assert.True(PointUtility.GetIntersection4Lines(p, q, new PointLF(0, 2), new PointLF(2, 0), out PointLF cross));
            Assert.Equal(1, cross.X, 6);
            // The carrying lines meet at (3,3), which is beyond the first segment's end (1,1), so
            // segment bounds reject it.
            Assert.False(PointUtility.GetIntersection4LineSegments(p, new PointLF(1, 1), new PointLF(3, 0), new PointLF(3, 5), out _));
            // A crossing on a segment at x = 0.1 that rounds to 0.10000000000000002 still lies on it.
            Assert.True(PointUtility.GetIntersection4LineSegments(new PointLF(0.1, -1), new PointLF(0.1, 1), p, new PointLF(3, 3), out PointLF onBoth));
            Assert.Equal(0.1, onBoth.X, 6);
            // The first argument pair acts as an unbounded line, so (3,3) counts because it lies
            // within the segment's y range of 0 to 5.
            Assert.True(PointUtility.GetIntersection4LineAndLineSegment(p, new PointLF(1, 1), new PointLF(3, 0), new PointLF(3, 5), out PointLF onSegment));
            Assert.Equal(3, onSegment.Y, 6);
            // The lines meet at (-1,-1), which is behind the ray's start (1,1), so the ray misses.
            // This also shows that the first point is where the ray starts.
            Assert.False(PointUtility.GetIntersection4RayAndLine(new PointLF(1, 1), q, new PointLF(-1, 0), new PointLF(-1, 5), out _));
            // The ray runs past its second point (2,2) and reaches the segment at (5,5).
            Assert.True(PointUtility.GetIntersection4RayAndLineSegment(p, q, new PointLF(5, 0), new PointLF(5, 9), out PointLF ahead));
            Assert.Equal(5, ahead.Y, 6);
            Assert.Equal(new PointF(1, 0), PointUtility.GetNearestPoint(new PointF(0, 0), new[] { new PointF(5, 5), new PointF(1, 0) }));
            // The arguments are vertex count, radius and centre, so 4 gives four points.
            Assert.Equal(4, PointUtility.GetRegularPolygonPoints(4, 1, new PointLF(0, 0)).Length);
        }

        [Fact]
        public void ParallelLineThroughAPointLiesOnThatPointsSide()
        {
            // Every returned point lies on y = -5, the side of the x-axis where the given point
            // is.
            var below = LineUtility.GetParallelLine(new PointLF(0, 0), new PointLF(10, 0), new PointLF(3, -5));
            Assert.All(below, p => Assert.Equal(-5, p.Y, 6));
            var above = LineUtility.GetParallelLine(new PointF(0, 0), new PointF(10, 0), new PointF(3, 5));
            Assert.All(above, p => Assert.Equal(5, p.Y, 4));
            // For the direction from (0,0) to (10,0), an offset of +2 gives the line y = 2.
            var shifted = LineUtility.GetParallelLine(new PointF(0, 0), new PointF(10, 0), 2f);
            Assert.Equal(2, shifted[0].Y, 4);
        }

        [Fact]
        public void LinesAndFits()
        {
            // A, B and C describe Ax + By + C = 0 for the line through (0,0) and (2,1). The point
            // (4,2) lies on that line, so the residual is 0.
            LineUtility.GetLine(new PointF(0, 0), new PointF(2, 1), out float A, out float B, out float C);
            Assert.Equal(0, A * 4 + B * 2 + C, 5);
            // The points lie exactly on y = 2x + 1, so the least-squares fit gives k = 2 and b =
            // 1.
            var pts = new[] { new PointF(0, 1), new PointF(1, 3), new PointF(2, 5), new PointF(3, 7) };
            Assert.True(ShapeUtility.GetLineByFitting(pts, out double k, out double b));
            Assert.Equal(2, k, 4);
            Assert.Equal(1, b, 4);
            PointF begin = default, end = default;
            // FitALine writes the two end points of the fitted segment through its ref arguments,
            // and the collinear input point pts[2] lies on that segment.
            Assert.True(LineUtility.FitALine(pts, ref begin, ref end));
            Assert.Equal(0, DistanceUtility.GetDistance4Point2Line(pts[2], begin, end), 3);
            Assert.Equal(4, LineUtility.GetVertical(new double[] { 0, 0 }, new double[] { 10, 0 }, 5).Count);
        }

        [Fact]
        public void ShapesAreaAndCircles()
        {
            var square = new[] { new PointLF(0, 0), new PointLF(1, 0), new PointLF(1, 1), new PointLF(0, 1) };
            Assert.Equal(1, ShapeUtility.GetArea(square), 6);
            // (1,0), (-1,0) and (0,1) all lie on the unit circle, so the centre c is (0,0) and the
            // radius is 1.
            Assert.True(ShapeUtility.GetCircle(new PointF(1, 0), new PointF(-1, 0), new PointF(0, 1), out PointF c, out double r));
            Assert.Equal(1, r, 4);
            // Twelve points evenly spaced on the circle of radius 5 around (2,3) are fitted back
            // to that circle.
            var ring = PointUtility.GetRegularPolygonPoints(12, 5, new PointLF(2, 3));
            Assert.True(ShapeUtility.GetCircleByFitting(ring, out PointLF center, out double radius));
            Assert.Equal(5, radius, 3);
            Assert.Equal(3, center.Y, 3);
            // The point (0,-1) is exactly 1 away from the centre c = (0,0), so its error against
            // radius 1 is 0.
            Assert.Equal(0, OtherUtility.GetMeanSquaredError4Circle(c, 1, new[] { new PointF(0, -1) }), 4);
        }

        [Fact]
        public void PositionsOfPointsAndPolygonOrientation()
        {
            var square = new[] { new PointLF(0, 0), new PointLF(1, 0), new PointLF(1, 1), new PointLF(0, 1) };
            // The square is listed counterclockwise in y-up coordinates, so the test expects true,
            // and after Reverse it expects false.
            Assert.True(PositionUtility.IsPolygonCountClockwise(square));
            System.Array.Reverse(square);
            Assert.False(PositionUtility.IsPolygonCountClockwise(square));
            // Containment is tested on the reversed, clockwise square, so it does not depend on
            // the order of the vertices.
            Assert.True(PositionUtility.IsPointInPolygon(new PointLF(0.5, 0.5), square));
            Assert.False(PositionUtility.IsPointInPolygon(new PointLF(1.5, 0.5), square));
            // After the reversal the two triangles are (0,1),(1,1),(1,0) and (1,0),(0,0),(0,1).
            // The point (0.2,0.2) has x + y < 1, so it lies in the second triangle only, and XOR
            // asserts exactly one hit.
            Assert.True(PositionUtility.IsPointInTriangle(new PointLF(0.2, 0.2), square[0], square[1], square[2]) ^ PositionUtility.IsPointInTriangle(new PointLF(0.2, 0.2), square[2], square[3], square[0]));
            // (5,0) is on the ray from the origin through (1,0), within the 0.01 tolerance, but it
            // is beyond the segment between the same two points.
            Assert.True(PositionUtility.IsPointAtRay(new PointLF(5, 0), new PointLF(0, 0), new PointLF(1, 0), 0.01));
            Assert.False(PositionUtility.IsPointAtLineSegment(new PointLF(5, 0), new PointLF(0, 0), new PointLF(1, 0), 0.01));
            Assert.True(PositionUtility.IsLineSegmentsIntersected(new PointLF(0, 0), new PointLF(2, 2), new PointLF(0, 2), new PointLF(2, 0)));
        }

        [Fact]
        public void FarthestAndNearestPointToALine()
        {
            var line = new[] { new PointF(0, 0), new PointF(10, 0) };
            // The distances to the x-axis are 2, 7 and 1, so entry 0 (the farthest) is index 1 and
            // entry 1 (the nearest) is index 2. An empty point array gives null.
            var result = OtherUtility.GetMaxAndMinPointToLine(line, new[] { new PointF(1, 2), new PointF(2, 7), new PointF(3, 1) });
            Assert.Equal(1, result[0].Index);
            Assert.Equal(2, result[1].Index);
            Assert.Null(OtherUtility.GetMaxAndMinPointToLine(line, new PointF[0]));
        }

        [Fact]
        public void ChangeOfFrameMapsAxesOntoAxes()
        {
            // Each frame is built from an origin, a point on its x-axis and a point on its y-axis,
            // and the axis lengths count. (4,3) is 2 of A's x vector (2,0) plus 3 of A's y vector
            // (0,1). In B this becomes (10,10) + 2·(0,1) + 3·(-1,0) = (7,12).
            var a = new SpaceChange.SpaceCoordInfo(new PointLF(0, 0), new PointLF(2, 0), new PointLF(0, 1));
            var b = new SpaceChange.SpaceCoordInfo(new PointLF(10, 10), new PointLF(10, 11), new PointLF(9, 10));
            var m = SpaceChange.SpaceA2SpaceB(a, b);
            var p = new PointLF(4, 3);
            SpaceChange.transformPoint(ref p, m);
            Assert.Equal(7, p.X, 6);
            Assert.Equal(12, p.Y, 6);
        }
    }
}
