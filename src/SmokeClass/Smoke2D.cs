using System;
using Microsoft.DirectX.Direct3D;
using CustomVertex = Microsoft.DirectX.Direct3D.CustomVertex;
using System.Drawing;	// for Color

namespace SmokeClass
{
    /// <summary>
    /// Grid smoke solver on an N*N sheet, the two-dimensional counterpart of Smoke3DClass. Every
    /// solver step computes the interior cells 1..N-2, and set_bnd makes the edge cells follow them.
    /// </summary>
    public class Smoke2D
    {
        private Smoke_Node[,] smoke;
        private int NumOfNodes;
        private IndexBuffer ib;
        private VertexBuffer vb;
        private readonly int[] indices; // cached indices for index buffer
        private Device device;

        private float[,] density;
        private float[,] density_prev;
        private float[,] v;
        private float[,] v_prev;
        private float[,] u;
        private float[,] u_prev;

        public float timestep = 1.0f / 60.0f;   //for the velocity,...

        //constructor: allocation of the smoke fields

        public Smoke2D(int Nodes, Device deviceForm)
        {
            NumOfNodes = Nodes;
            // Each of the (N-1)^2 quads takes two triangles of 3 indices.
            indices = new int[(NumOfNodes - 1) * (NumOfNodes - 1) * 6];
            device = deviceForm;
            smoke = new Smoke_Node[Nodes, Nodes];
            density = new float[Nodes, Nodes];
            density_prev = new float[Nodes, Nodes];
            v = new float[Nodes, Nodes];
            v_prev = new float[Nodes, Nodes];
            u = new float[Nodes, Nodes];
            u_prev = new float[Nodes, Nodes];

            // Create and place all nodes and set the initial velocity.
            for (int i = 0; i < NumOfNodes; i++)
                for (int j = 0; j < NumOfNodes; j++)
                {
                    smoke[i, j] = new Smoke_Node();
                    // Grid spacing is 0.25 world units. Array index i drives Y and j drives X.
                    smoke[i, j].pos.X = j / 4f;
                    smoke[i, j].pos.Y = i / 4f;
                    v[i, j] = j;
                    u[i, j] = i;
                }

            vb = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), NumOfNodes * NumOfNodes, device, Usage.Dynamic | Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Default);

            ib = new IndexBuffer(typeof(int), indices.Length, device, Usage.WriteOnly, Pool.Default);
            ib.Created += new System.EventHandler(this.OnIndexBufferCreate);
            OnIndexBufferCreate(ib, null);

            // Seeds a single source cell with a large density. This requires N >= 9.
            density[7, 7] = 1000 * 100;
        }

        /// <summary>
        /// Builds the triangles for the N*N sheet laid out row by row (vertex = k + i*N).
        /// </summary>
        private void OnIndexBufferCreate(object sender, EventArgs e)
        {
            IndexBuffer ib = (IndexBuffer)sender;
            int j = 0;
            for (int i = 0; i < NumOfNodes - 1; i++)
            {
                for (int k = 0; k < NumOfNodes - 1; k++)
                {
                    indices[j] = k + i * NumOfNodes;
                    j++;
                    indices[j] = k + 1 + i * NumOfNodes;
                    j++;
                    indices[j] = k + 1 + (i + 1) * NumOfNodes;
                    j++;

                    indices[j] = k + i * NumOfNodes;
                    j++;
                    indices[j] = k + 1 + (i + 1) * NumOfNodes;
                    j++;
                    indices[j] = k + (i + 1) * NumOfNodes;
                    j++;
                }
            }
            ib.SetData(indices, 0, LockFlags.None);
        }

        private void OnVertexBufferCreate(object sender, EventArgs e)
        {
            VertexBuffer vb = (VertexBuffer)sender;
            CustomVertex.PositionNormalColored[] verts = new CustomVertex.PositionNormalColored[NumOfNodes * NumOfNodes];
            int i = 0;

            for (int j = 0; j < NumOfNodes; j++)
                for (int k = 0; k < NumOfNodes; k++)
                {
                    verts[i].Position = smoke[j, k].pos;
                    verts[i].Color = smoke[j, k].color.ToArgb();
                    verts[i].Normal = smoke[j, k].normal;
                    i++;
                }
            vb.SetData(verts, 0, LockFlags.None);
        }

        /// <summary>
        /// Velocity has to be updated before density, because density advection reads the u and v
        /// fields.
        /// </summary>
        public void UpdateFrame()
        {
            VelocityStep();
            DensityStep();
            CalcColor();
        }

        private void DensityStep()
        {
            SwapArrays(ref density_prev, ref density);
            Diffuse(0, ref density, density_prev, 0.01f);
            SwapArrays(ref density_prev, ref density);
            Advection(0, ref density, density_prev, u, v);
        }

        private void SwapArrays(ref float[,] a, ref float[,] b)
        {
            float[,] temp = a;
            a = b;
            b = temp;
        }

        private void VelocityStep()
        {
            SwapArrays(ref u, ref u_prev);
            Diffuse(1, ref u, u_prev, 0.01f);
            SwapArrays(ref v, ref v_prev);
            Diffuse(2, ref v, v_prev, 0.01f);
            project(ref u, ref v, ref u_prev, ref v_prev);
            SwapArrays(ref u, ref u_prev);
            SwapArrays(ref v, ref v_prev);
            Advection(1, ref u, u_prev, u_prev, v_prev);
            Advection(2, ref v, v_prev, u_prev, v_prev);
            project(ref u, ref v, ref u_prev, ref v_prev);
        }

        /// <summary>
        /// Pressure projection. v_prev holds the divergence and u_prev holds the pressure solve.
        /// </summary>
        private void project(ref float[,] u, ref float[,] v, ref float[,] u_prev, ref float[,] v_prev)
        {
            for (int l = 1; l < NumOfNodes - 1; l++)
                for (int m = 1; m < NumOfNodes - 1; m++)
                {
                    v_prev[l, m] = -0.5f * (u[l + 1, m] - u[l - 1, m] + v[l, m + 1] - v[l, m - 1]) / NumOfNodes;
                    u_prev[l, m] = 0;
                }

            LinearSolver(0, 1.0f, ref u_prev, v_prev, 4f);
            for (int l = 1; l < NumOfNodes - 1; l++)
                for (int m = 1; m < NumOfNodes - 1; m++)
                {
                    u[l, m] -= 0.5f * NumOfNodes * (u_prev[l + 1, m] - u_prev[l - 1, m]);
                    v[l, m] -= 0.5f * NumOfNodes * (u_prev[l, m + 1] - u_prev[l, m - 1]);
                }
        }

        private void Advection(int b, ref float[,] current, float[,] previous, float[,] u, float[,] v)
        {
            int i, j;
            float x, y, s0, t0, s1, t1, dtx;

            dtx = timestep * NumOfNodes;

            for (int k = 1; k < NumOfNodes - 1; k++)
                for (int l = 1; l < NumOfNodes - 1; l++)
                {
                    x = k - dtx * u[k, l];
                    y = l - dtx * v[k, l];
                    // Clamps the back-traced point so that the +1 cells stay inside the grid.
                    if (x < 0.5f)
                        x = 0.5f;
                    if (x > NumOfNodes - 1.5f)
                        x = NumOfNodes - 1.5f;
                    i = (int)x;
                    if (y < 0.5f)
                        y = 0.5f;
                    if (y > NumOfNodes - 1.5f)
                        y = NumOfNodes - 1.5f;
                    j = (int)y;
                    s1 = x - i;
                    s0 = 1 - s1;
                    t1 = y - j;
                    t0 = 1 - t1;
                    current[k, l] = s0 * (t0 * previous[i, j] + t1 * previous[i, j + 1]) + s1 * (t0 * previous[i + 1, j] + t1 * previous[i + 1, j + 1]);
                }

            set_bnd(b, current);
        }

        private void LinearSolver(int b, float a, ref float[,] current, float[,] previous, float c)
        {
            // A fixed 20 Gauss-Seidel sweeps. Cells are updated in place, so later cells already
            // use this sweep's values.
            for (int l = 0; l < 20; l++)
            {
                for (int i = 1; i < NumOfNodes - 1; i++)
                    for (int j = 1; j < NumOfNodes - 1; j++)
                        current[i, j] = (previous[i, j] + a * (current[i, j + 1] + current[i, j - 1] + current[i - 1, j] + current[i + 1, j])) / c;
                set_bnd(b, current);
            }
        }

        private void Diffuse(int b, ref float[,] current, float[,] prev, float rate)
        {
            float a = rate * NumOfNodes * NumOfNodes * timestep;

            //gauss-seidal smoothing
            LinearSolver(b, a, ref current, prev, 1f + 4f * a);
        }

        private void CalcColor()
        {
            for (int i = 1; i < NumOfNodes - 1; i++)
                for (int j = 1; j < NumOfNodes - 1; j++)
                {
                    // Density is scaled by 20 and clamped to 0..255 to give the gray level.
                    smoke[i, j].r = Math.Abs((int)(density[i, j] * 20));
                    if (smoke[i, j].r > 255)
                        smoke[i, j].r = 255;

                    smoke[i, j].color = Color.FromArgb(255, smoke[i, j].r, smoke[i, j].r, smoke[i, j].r);
                    // Cells with zero density are made fully transparent.
                    if (smoke[i, j].r == 0)
                        smoke[i, j].color = Color.FromArgb(0, 0, 0, 0);
                }
        }

        /// <summary>
        /// Each edge cell copies its inner neighbour; b = 1 negates u across the first index and
        /// b = 2 negates v across the second, so no flow leaves the grid.
        /// </summary>
        private void set_bnd(int b, float[,] x)
        {
            int last = NumOfNodes - 1;
            for (int i = 1; i < last; i++)
            {
                x[0, i] = b == 1 ? -x[1, i] : x[1, i];
                x[last, i] = b == 1 ? -x[last - 1, i] : x[last - 1, i];
                x[i, 0] = b == 2 ? -x[i, 1] : x[i, 1];
                x[i, last] = b == 2 ? -x[i, last - 1] : x[i, last - 1];
            }
        }

        /// <summary>
        /// Draws the sheet as one indexed triangle list, refilling the vertex buffer from the nodes.
        /// </summary>
        public void DrawSmoke(Texture Tex)
        {
            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            OnVertexBufferCreate(vb, null);
            device.SetStreamSource(0, vb, 0);
            device.Indices = ib;
            device.SetTexture(0, Tex);
            // Standard alpha blending, so empty cells stay see-through.
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.AlphaBlendEnable = true;

            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, NumOfNodes * NumOfNodes, 0, indices.Length / 3);
        }
    }
}
