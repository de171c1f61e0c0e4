/*
 * Simulates smoke on a cubic grid with a grid fluid solver and draws it through Direct3D as
 * stacked, alpha-blended colored slices. The constructor allocates the node grid and paired
 * current/previous field arrays, fills one index buffer for an N×N slice, and seeds a single cell
 * with density. Each UpdateFrame call advances velocity (diffuse, project, advect, project), then
 * density (diffuse, advect), then turns density into grey node colors. DrawSmoke then copies each
 * slice's node data into the single vertex buffer and draws that slice before loading the next.
 * Velocity acts only along the first two grid indices, and the third index is carried through
 * unchanged.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using CustomVertex = Microsoft.DirectX.Direct3D.CustomVertex;
using System.Drawing;	// for Color

namespace Smoke3DClass
{
    public class Spring_Node // similar to d3dnode
    {
        public Vector3 pos;  // position in 3D
        public Vector3 normal;        // normal deciding the direction of light
        public int r; //color
        public int g;
        public int b;
        public Color color;
        /// <summary>
        /// Puts the node at the origin; its color stays the default until CalcColor sets it, and
        /// its normal stays the zero vector.
        /// </summary>
        public Spring_Node(int max_neighbours)
        {
            pos = new Vector3();

        }
    }

    /// <summary>
    /// Grid smoke solver on an N*N*N lattice. Every solver step computes the interior cells 1..N-2,
    /// and set_bnd makes the outer layer of cells follow them.
    /// </summary>
    public class Smoke3DClass
    {
        public const int max_neighbours = 8;
        private const float k = 700f;  // Spring constant
        private const float damping = 0.99f; //damping of velocity
        private const float mass = 1f;  // Mass of the node (1 kg)
        /// <summary>
        /// Diffusion rate of density and viscosity of velocity; Diffuse scales each by N² and
        /// timestep.
        /// </summary>
        private const float diff = 0.01f;
        private const float visc = 0.01f;
        private Vector3[] force = new Vector3[max_neighbours];
        private Vector3 gravity = new Vector3(0, 9.8f, 0f); //gravity

        public Spring_Node[,,] smoke;
        public int NumOfNodes;
        public IndexBuffer ib;
        public VertexBuffer vb;
        private readonly int[] indices; // cached indices for index buffer
        private Device device;

        /// <summary>
        /// Each field has a _prev partner, and SwapArrays exchanges the references, so after a step
        /// either field may hold the other's array.
        /// </summary>
        private float[, ,] density;
        private float[, ,] density_prev;
        private float[, ,] v;
        private float[, ,] v_prev;
        private float[, ,] u;
        private float[, ,] u_prev;
        private float[, ,] w;
        private float[, ,] w_prev;

        /// <summary>
        /// Used by Diffuse to scale the rate and by Advection for the back-trace distance.
        /// </summary>
        public float timestep = 1.0f / 60.0f;   //for the velocity,...

        //constructor: allocation of the smoke fields

        public Smoke3DClass(int Nodes, Device deviceForm)
        {
            NumOfNodes = Nodes;
            // Two triangles of three indices for each of the (N-1)² quads of one slice; for N = 10
            // that is 81 quads and 486 indices.
            indices = new int[(NumOfNodes - 1) * (NumOfNodes - 1) * 6];
            device = deviceForm;
            smoke = new Spring_Node[Nodes, Nodes, Nodes];
            density = new float[Nodes, Nodes, Nodes];
            density_prev = new float[Nodes, Nodes, Nodes];
            v = new float[Nodes, Nodes, Nodes];
            v_prev = new float[Nodes, Nodes, Nodes];
            u = new float[Nodes, Nodes, Nodes];
            u_prev = new float[Nodes, Nodes, Nodes];
            w = new float[Nodes, Nodes, Nodes];
            w_prev = new float[Nodes, Nodes, Nodes];

            // Create all nodes
            for (int i = 0; i < NumOfNodes; i++)
                for (int j = 0; j < NumOfNodes; j++)
                    for (int k = 0; k < NumOfNodes; k++)
                        smoke[i, j, k] = new Spring_Node(max_neighbours);

            // Place all nodes and set the initial velocity and density.
            for (int i = 0; i < NumOfNodes; i++)
                for (int j = 0; j < NumOfNodes; j++)
                    for (int L = 0; L < NumOfNodes; L++)
                    {
                        // Nodes are 0.25 apart; the second index sets X, the first Y and the third
                        // Z, so each slice drawn later lies in an XY plane.
                        smoke[i, j, L].pos.X = j / 4f;
                        smoke[i, j, L].pos.Y = i / 4f;
                        smoke[i, j, L].pos.Z = L / 4f;
                        v[i, j, L] = j;
                        u[i, j, L] = i;
                        density[i, j, L] = 0f;
                        density_prev[i, j, L] = 0f;
                    }

            vb = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), NumOfNodes * NumOfNodes, device, Usage.Dynamic | Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Default);

            ib = new IndexBuffer(typeof(int), indices.Length, device, Usage.WriteOnly, Pool.Default);
            // The Created handler refills the indices whenever Direct3D recreates the buffer; the
            // direct call fills it the first time.
            ib.Created += new System.EventHandler(this.OnIndexBufferCreate);
            OnIndexBufferCreate(ib, null);

            // These loops run once each, seeding only cell [7,7,6] with 100000; Nodes must be at
            // least 8 or this indexing throws.
            for (int j = 7; j < 8; j++)
            {
                for (int k = 7; k < 8; k++)
                {
                    density[j, k, 6] = 1000 * 100;
                }
            }

        }

        /// <summary>
        /// Returns true when (i, j) is one of the eight cells around (l, m) in a 2D grid, and false
        /// for (l, m) itself or any farther cell.
        /// </summary>
        private bool neigh(int i, int j, int l, int m)
        {
            if ((i == l - 1 && j == m - 1) || (i == l - 1 && j == m) || (i == l - 1 && j == m + 1) ||
                (i == l + 1 && j == m - 1) || (i == l + 1 && j == m) || (i == l + 1 && j == m + 1) ||
                (i == l && j == m - 1) || (i == l && j == m + 1))
                return true;
            return false;
        }


        private void OnIndexBufferCreate(object sender, EventArgs e)
        {
            IndexBuffer ib = (IndexBuffer)sender;
            int j = 0;
            for (int i = 0; i < NumOfNodes - 1; i++)
            {
                for (int k = 0; k < NumOfNodes - 1; k++)
                {
                    // Vertex index is column + row·N, the same order OnVertexBufferCreate writes.
                    // For N = 4, quad (row 0, column 0) gives triangles 0,1,5 and 0,5,4.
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

        /// <summary>
        /// Copies slice l (fixed third index) into the vertex buffer, row j and column k landing at
        /// index j·N + k to match the index buffer.
        /// </summary>
        private void OnVertexBufferCreate(object sender, EventArgs e, int l)
        {

            VertexBuffer vb = (VertexBuffer)sender;
            CustomVertex.PositionNormalColored[] verts = new CustomVertex.PositionNormalColored[NumOfNodes * NumOfNodes];
            int i = 0;

            for (int j = 0; j < NumOfNodes; j++)
                for (int k = 0; k < NumOfNodes; k++)
                {
                    verts[i].Position = smoke[j, k, l].pos;
                    verts[i].Color = smoke[j, k, l].color.ToArgb();
                    verts[i].Normal = smoke[j, k, l].normal;
                    i++;
                }
            vb.SetData(verts, 0, LockFlags.None);

        }

        public void UpdateFrame()
        {

            // Velocity goes first so density is advected by this frame's velocity, and colors are
            // taken from the new density.
            VelocityStep();
            DensityStep();
            CalcColor();
        }

        private void DensityStep()
        {
            // Moves the last density into density_prev as the source; the second swap makes the
            // diffused result the source for advection.
            SwapArrays(ref density_prev, ref density);
            Diffuse(0, ref density, density_prev, diff);
            SwapArrays(ref density_prev, ref density);
            Advection(0, ref density, density_prev, u, v);
        }

        private void SwapArrays(ref float[, ,] a, ref float[, ,] b)
        {
            float[, ,] temp = a;
            a = b;
            b = temp;
        }

        private void VelocityStep()
        {
            // Each swap makes the old field the source; project then uses u_prev and v_prev as
            // scratch for pressure and divergence.
            SwapArrays(ref u, ref u_prev);
            Diffuse(1, ref u, u_prev, visc);
            SwapArrays(ref v, ref v_prev);
            Diffuse(2, ref v, v_prev, visc);
            project(ref u, ref v, ref u_prev, ref v_prev);
            SwapArrays(ref u, ref u_prev);
            SwapArrays(ref v, ref v_prev);
            // Both components are advected by the projected velocity, which after the swaps sits
            // in u_prev and v_prev.
            Advection(1, ref u, u_prev, u_prev, v_prev);
            Advection(2, ref v, v_prev, u_prev, v_prev);
            project(ref u, ref v, ref u_prev, ref v_prev);

        }

        private void project(ref float[, ,] u, ref float[, ,] v, ref float[, ,] u_prev, ref float[, ,] v_prev)
        {
            for (int l = 1; l < NumOfNodes - 1; l++)
                for (int m = 1; m < NumOfNodes - 1; m++)
                    for (int n = 1; n < NumOfNodes - 1; n++)
                    {

                        // Central-difference divergence across the first two indices, scaled by
                        // -0.5/N; u_prev is zeroed as the first pressure guess.
                        v_prev[l, m, n] = -0.5f * (u[l + 1, m, n] - u[l - 1, m, n] + v[l, m + 1, n] - v[l, m - 1, n]) / NumOfNodes;
                        u_prev[l, m, n] = 0;
                    }


            // With a = 1 and c = 6, each of the 20 sweeps sets a cell's pressure to the mean of
            // its six neighbours plus its divergence term.
            LinearSolver(0, 1.0f, ref u_prev, v_prev, 6f);
            for (int l = 1; l < NumOfNodes - 1; l++)
                for (int m = 1; m < NumOfNodes - 1; m++)
                    for (int n = 1; n < NumOfNodes - 1; n++)
                    {

                        // Subtracting the pressure gradient removes the divergent part of the
                        // velocity; only interior cells are changed here.
                        u[l, m, n] -= 0.5f * NumOfNodes * (u_prev[l + 1, m, n] - u_prev[l - 1, m, n]);

                        v[l, m, n] -= 0.5f * NumOfNodes * (u_prev[l, m + 1, n] - u_prev[l, m - 1, n]);

                    }
        }

        private void Advection(int b, ref float[, ,] current, float[, ,] previous, float[, ,] u, float[, ,] v)
        {
            int i, j;
            float x, y, s0, t0, s1, t1, dtx;

            // Back-trace distance in cells per unit velocity; for N = 10 it is 10/60 ≈ 0.167.
            dtx = timestep * NumOfNodes;

            for (int k = 1; k < NumOfNodes - 1; k++)
                for (int l = 1; l < NumOfNodes - 1; l++)
                    for (int m = 1; m < NumOfNodes - 1; m++)
                    {
                        // Traces each cell back along the velocity. With N = 10, k = 5 and u = 3:
                        // x = 5 - 0.5 = 4.5, so i = 4 and s0 = s1 = 0.5, averaging rows 4 and 5.
                        x = k - dtx * u[k, l, m];
                        y = l - dtx * v[k, l, m];
                        // Clamps the back-traced point so that the +1 cells stay inside the grid.
                        if (x < 0.5f)
                            x = 0.5f;
                        // Keeping x at most N-1.5 makes i at most N-2, so i+1 stays within the
                        // array.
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
                        // Bilinear interpolation in the first two indices within the same
                        // third-index layer m.
                        current[k, l, m] = s0 * (t0 * previous[i, j, m] + t1 * previous[i, j + 1, m]) + s1 * (t0 * previous[i + 1, j, m] + t1 * previous[i + 1, j + 1, m]);

                    }

            set_bnd(b, current);

        }





        private void LinearSolver(int b, float a, ref float[, ,] current, float[, ,] previous, float c)
        {
            // 20 Gauss-Seidel sweeps; cells are updated in place, so later cells in a sweep
            // already see updated neighbours.
            for (int l = 0; l < 20; l++)
            {
                for (int k = 1; k < NumOfNodes - 1; k++)
                {
                    for (int i = 1; i < NumOfNodes - 1; i++)
                        for (int j = 1; j < NumOfNodes - 1; j++)
                        {
                            // New value is the source plus a times the six neighbours, divided by
                            // c.
                            current[k, i, j] = (previous[k, i, j] + a * (current[k, i, j + 1] + current[k, i, j - 1] + current[k - 1, i, j] + current[k + 1, i, j] + current[k, i - 1, j] + current[k, i + 1, j])) / c;
                        }
                }
                set_bnd(b, current);
            }

        }

        private void Diffuse(int b, ref float[, ,] current, float[, ,] prev, float rate)
        {
            // For N = 10 this is 0.01·100/60 ≈ 0.0167; with c = 1 + 6a the source and six
            // neighbour weights sum to one.
            float a = rate * NumOfNodes * NumOfNodes * timestep;

            //gauss-seidal smoothing
            LinearSolver(b, a, ref current, prev, 1f + 6f * a);
        }

        private void CalcColor()
        {

            for (int i = 1; i < NumOfNodes - 1; i++)
                for (int j = 1; j < NumOfNodes - 1; j++)
                    for (int k = 1; k < NumOfNodes - 1; k++)
                    {
                        // Grey level is |density|·20, capped at 255; density 5 gives 100, and the
                        // seed 100000 gives 255.
                        smoke[i, j, k].r = Math.Abs((int)(density[i, j, k] * 20));
                        if (smoke[i, j, k].r > 255)
                            smoke[i, j, k].r = 255;
                        if (smoke[i, j, k].g > 255)
                            smoke[i, j, k].g = 255;
                        if (smoke[i, j, k].b > 255)
                            smoke[i, j, k].b = 255;

                        // Cells with level 0 get alpha 0 and vanish under DrawSmoke's alpha
                        // blending; outer-layer nodes are never set here and keep a color whose
                        // ToArgb is 0.
                        smoke[i, j, k].color = Color.FromArgb(255, smoke[i, j, k].r, smoke[i, j, k].r, smoke[i, j, k].r);
                        if (smoke[i, j, k].r == 0)
                            smoke[i, j, k].color = Color.FromArgb(0, smoke[i, j, k].r, smoke[i, j, k].r, smoke[i, j, k].r);

                    }
        }

        /// <summary>
        /// Each face cell copies its inner neighbour; b = 1 negates u on the faces across the first
        /// index and b = 2 negates v on the faces across the second, so no flow leaves the box.
        /// </summary>
        private void set_bnd(int b, float[, ,] x)
        {
            // Only cells with exactly one index on a face are set; edges and corners, where two or
            // more indices are 0 or last, are not written.
            int last = NumOfNodes - 1;
            for (int i = 1; i < last; i++)
                for (int j = 1; j < last; j++)
                {
                    x[0, i, j] = b == 1 ? -x[1, i, j] : x[1, i, j];
                    x[last, i, j] = b == 1 ? -x[last - 1, i, j] : x[last - 1, i, j];
                    x[i, 0, j] = b == 2 ? -x[i, 1, j] : x[i, 1, j];
                    x[i, last, j] = b == 2 ? -x[i, last - 1, j] : x[i, last - 1, j];
                    x[i, j, 0] = x[i, j, 1];
                    x[i, j, last] = x[i, j, last - 1];
                }
        }

        public void DrawSmoke(Texture Tex)
        {
            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            device.SetStreamSource(0, vb, 0);
            device.Indices = ib;
            // Multiplying by a zero translation leaves the world matrix unchanged.
            device.Transform.World *= Microsoft.DirectX.Matrix.Translation(0.0f, 0.0f, 0.0f);
            device.SetTexture(0, Tex);
            // Blends by the source alpha that CalcColor sets, so zero-alpha vertices leave the
            // background visible.
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.AlphaBlendEnable = true;



            // Draws slices 0 through N-2 back along Z, each time overwriting the one vertex buffer
            // with that slice before drawing all its triangles.
            for (int i = 0; i < NumOfNodes - 1; i++)
            {
                OnVertexBufferCreate(vb, null, i);
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, NumOfNodes * NumOfNodes, 0, indices.Length / 3);
            }
        }
    }
}
