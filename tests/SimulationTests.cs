/*
 * These tests check the cloth, rope and 2D and 3D smoke simulations by stepping frames and then
 * inspecting node state and the vertex and index data that drawing leaves on a Direct3D device.
 * NewDevice builds a hardware device on a new form with default present parameters and is also
 * used by ProgramTests.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClothClass;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using RopeClass;
using SmokeClass;
using Xunit;

// The forms share one display, and Cloth keeps its size in a static field.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyDirectXAppDevice.Tests
{
    public class SimulationTests
    {
        internal static Device NewDevice()
        {
            return new Device(0, DeviceType.Hardware, new Form(), CreateFlags.HardwareVertexProcessing, new PresentParameters());
        }

        [Fact]
        public void Smoke2DSpreadsAlongTheVelocityAndItsColoursFollowTheDensity()
        {
            Device device = NewDevice();
            // A 20×20 grid is stepped for five frames before it is drawn.
            Smoke2D smoke = new Smoke2D(20, device);
            for (int frame = 0; frame < 5; frame++)
                smoke.UpdateFrame();
            smoke.DrawSmoke(null);

            CustomVertex.PositionNormalColored[] verts = (CustomVertex.PositionNormalColored[])device.GetStreamSource(0).Data;
            Assert.Equal(20 * 20, verts.Length);
            // 19×19 quads of two triangles each give 19 × 19 × 6 = 2166 indices.
            Assert.Equal(19 * 19 * 6, ((int[])device.Indices.Data).Length);
            Color[] colors = verts.Select(v => Color.FromArgb(v.Color)).ToArray();
            // Each vertex is either fully transparent black or an opaque grey, and at least one of
            // each kind must occur.
            Assert.All(colors, c => Assert.True(c.ToArgb() == 0 || (c.A == 255 && c.R == c.G && c.G == c.B)));
            Assert.Contains(colors, c => c.ToArgb() == 0);
            Assert.True(colors.Count(c => c.A == 255) > 1);

            // The source cell [7,7] sits at (1.75, 1.75); u = i and v = j carry the smoke towards +Y and +X.
            float weight = verts.Sum(v => Color.FromArgb(v.Color).R);
            // The density-weighted centroid, using red as the weight, must lie beyond the source
            // position on both axes.
            Assert.True(verts.Sum(v => v.Position.X * Color.FromArgb(v.Color).R) / weight > 1.75f);
            Assert.True(verts.Sum(v => v.Position.Y * Color.FromArgb(v.Color).R) / weight > 1.75f);
        }

        [Fact]
        public void Smoke3DMovesAlongTheVelocityAndEverySliceReachesTheDevice()
        {
            // Fifteen frames on a 16³ grid.
            const int n = 16;
            Device device = NewDevice();
            Smoke3DClass.Smoke3DClass smoke = new Smoke3DClass.Smoke3DClass(n, device);
            // A density that is no longer finite makes CalcColor throw.
            for (int frame = 0; frame < 15; frame++)
                smoke.UpdateFrame();
            smoke.DrawSmoke(null);

            // Density-weighted mean of the i and j indices over the whole volume.
            double weight = 0, i = 0, j = 0;
            for (int x = 0; x < n; x++)
                for (int y = 0; y < n; y++)
                    for (int z = 0; z < n; z++)
                    {
                        weight += smoke.smoke[x, y, z].r;
                        i += x * smoke.smoke[x, y, z].r;
                        j += y * smoke.smoke[x, y, z].r;
                    }
            // The source cell is [7,7,6]; u = i and v = j carry the smoke towards higher i and j.
            Assert.True(i / weight > 8 && j / weight > 8);

            // The slices are uploaded one after another; the last one drawn is z = n - 2.
            CustomVertex.PositionNormalColored[] verts = (CustomVertex.PositionNormalColored[])device.GetStreamSource(0).Data;
            // Vertices of a slice are laid out with y varying fastest, at index y + x × n.
            for (int x = 0; x < n; x++)
                for (int y = 0; y < n; y++)
                    Assert.Equal(smoke.smoke[x, y, n - 2].color.ToArgb(), verts[y + x * n].Color);
        }

        [Fact]
        public void ClothFallsFromItsTwoAnchorsWithUnitNormals()
        {
            Device device = NewDevice();
            Cloth cloth = new Cloth(10, device);
            // The nodes at row 0, columns 4 and 5, are the anchors and must not move.
            Vector3 anchor0 = cloth.cloth[0, 4].pos;
            Vector3 anchor1 = cloth.cloth[0, 5].pos;
            for (int frame = 0; frame < 60; frame++)
                cloth.UpdateFrame();
            cloth.DrawCloth(null);

            Assert.Equal(anchor0, cloth.cloth[0, 4].pos);
            Assert.Equal(anchor1, cloth.cloth[0, 5].pos);
            // After 60 frames the far corner has dropped below a height of 2.5.
            Assert.True(cloth.cloth[9, 9].pos.Y < 2.5f);
            // Every node's normal must have unit length to within 0.001.
            foreach (ClothClass.Spring_Node node in cloth.cloth)
                Assert.InRange(Math.Sqrt(node.normal.X * node.normal.X + node.normal.Y * node.normal.Y + node.normal.Z * node.normal.Z), 0.999, 1.001);

            CustomVertex.PositionNormalTextured[] verts = (CustomVertex.PositionNormalTextured[])device.GetStreamSource(0).Data;
            // Vertex 99 is node [9,9], at index 9 × 10 + 9, so the vertices are laid out row by
            // row.
            Assert.Equal(cloth.cloth[9, 9].pos, verts[99].Position);
            // 9 × 9 quads of six indices give 486.
            Assert.Equal(9 * 9 * 6, ((int[])device.Indices.Data).Length);
        }

        [Fact]
        public void RopeEndFallsWhileNodeZeroStays()
        {
            Rope rope = new Rope(10);
            Vector3 anchor = rope.rope[0].pos;
            for (int frame = 0; frame < 60; frame++)
            {
                // Each frame gathers forces first and then integrates positions from them.
                rope.AccomulateForces();
                rope.CalcNewPosition();
            }

            Assert.Equal(anchor, rope.rope[0].pos);
            Assert.True(rope.rope[9].pos.Y < 2.5f);
        }
    }
}
