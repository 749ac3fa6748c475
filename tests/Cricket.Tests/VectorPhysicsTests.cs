using System;
using Cricket.Utility.Maths;
using Xunit;
using MathsHelpers = Cricket.Resources.Maths.Maths;
using PhysicsRules = Cricket.Main.Physics.Physics;

namespace Cricket.Tests
{
    public class VectorPhysicsTests
    {
        [Fact]
        public void PlanesAndFrustumPlanesGiveSignedDistances()
        {
            // Plane through three points at height 5, wound counter-clockwise seen from above.
            Plane ground = new Plane(new Vector3D(0, 0, 5), new Vector3D(1, 0, 5), new Vector3D(0, 1, 5));
            Assert.Equal(1f, ground.Normal.Z, 5);
            Assert.Equal(-5f, ground.Distance, 5);

            // A frustum plane built unnormalised (as OpenGL.SetFrustum does) keeps its meaning
            // after Normalize, and a corner with W = 1 is measured by Dot(..., true).
            Vector3D plane = new Vector3D(0, 0, 2, -10).Normalize();
            Vector3D corner = new Vector3D(3, 4, 7, 1);
            Assert.Equal(2f, Vector3D.Dot(plane, corner, true), 5);
            Assert.Equal(2f, Vector3D.Dot(plane, corner, false) + plane.W, 5);
        }

        [Fact]
        public void GlMatrixMovesBoundingBoxCornersWithItsTranslation()
        {
            // Column-major matrix of GL.Translate(5, 0, 0) then GL.Rotate(90, 0, 0, 1).
            float[] m = { 0, 1, 0, 0, -1, 0, 0, 0, 0, 0, 1, 0, 5, 0, 0, 1 };
            Vector3D corner = new Vector3D(1, 2, 3) { W = 0 };
            Vector3D moved = corner.Multiply(m);
            Assert.Equal(3f, moved.X, 5);
            Assert.Equal(1f, moved.Y, 5);
            Assert.Equal(3f, moved.Z, 5);
            Assert.Equal(1f, corner.X);
        }

        [Fact]
        public void BallForcesPointTheWayTheFlightCodeExpects()
        {
            Vector3D velocity = new Vector3D(0, -4, 0);
            Vector3D backspinLift = PhysicsRules.ApplyMagnus(velocity, new Vector3D(-1, 0, 0), 0.0023f, 1.45f, 5f, 0.15f);
            Assert.True(backspinLift.Z > 0);
            Assert.Equal(0f, backspinLift.X, 5);
            Assert.Equal(-0.5f, PhysicsRules.ApplyGravity(0.5f).Z);

            // Only the wind across the line of flight pushes the ball.
            Vector3D push = PhysicsRules.ApplyWind(velocity, new Vector3D(1, 1, 0), 2f);
            Assert.Equal(2f, push.X, 5);
            Assert.Equal(0f, push.Y, 5);

            // A slip's 16x32 box from (100, 50) is in the line of the ball only if the line reaches it.
            Assert.True(PhysicsRules.DoesLineIntersectBox(100, 50, 16, 32, 90, 40, 200, 150));
            Assert.False(PhysicsRules.DoesLineIntersectBox(100, 50, 16, 32, 90, 40, 95, 45));
            Assert.False(PhysicsRules.DoesLineIntersectBox(100, 50, 16, 32, 0, 0, 200, 10));

            // Directions from Math.Atan2 either side of pi are close, not 2 pi apart.
            Assert.Equal(0.2f, MathsHelpers.DifferenceBetweenRadians(3.0416f, -3.0416f), 3);
        }
    }
}
