/*
 * Simulates a square sheet of cloth as a grid of point masses joined by springs and renders it
 * with Direct3D. The constructor lays the nodes out flat, records each node's rest distance to its
 * up-to-eight neighbours, and fills a vertex buffer and an index buffer. Each UpdateFrame sums
 * spring forces, integrates velocity and position, pins two nodes on the first row, uploads the
 * positions, and recomputes vertex normals. DrawCloth binds the buffers and draws two triangles
 * per grid cell. The grid size lives in a static field shared by every instance.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace ClothClass
{
	public class Cloth 
	{
		/// <summary>
		/// Sizes the per-node rest-length array and the scratch arrays below; an interior node has
		/// all 8 grid neighbours, including the diagonals.
		/// </summary>
		public const int max_neighbours = 8;
		/// <summary>
		/// Spring stiffness: a spring stretched by 0.05 pulls with 700 × 0.05 = 35 units of force.
		/// </summary>
		private const float k = 700;	
		public float timestep = 1.0f/60.0f;
		/// <summary>
		/// Velocity is multiplied by this once per step, so with no forces about 0.99^60 ≈ 0.55 of
		/// it remains after 60 steps.
		/// </summary>
		private const float damping = 0.99f;
		private const float mass = 1.0f;
		public Spring_Node[,] cloth;
		/// <summary>
		/// Static, so all Cloth instances share it; the latest constructor's value applies to every
		/// instance.
		/// </summary>
		public static int NumOfNodes;

		public IndexBuffer ib;
		public VertexBuffer vb;
		/// <summary>
		/// Two triangles of three indices per grid cell, so (N-1)²·6 entries; N = 10 gives 486.
		/// </summary>
		private readonly int[] indices;


		private Device device;

		/// <summary>
		/// Scratch arrays reused for each node, indexed by neighbour slot k.
		/// </summary>
		private float[] delta = new float[max_neighbours];
		private float[] dist = new float[max_neighbours];
		private Vector3[] force = new Vector3[max_neighbours];
		private Vector3[] force_dir = new Vector3[max_neighbours];
		/// <summary>
		/// CalcNewPosition subtracts this, so the +9.8 here accelerates nodes toward -Y.
		/// </summary>
		private Vector3 gravity = new Vector3(0.0f,9.8f,0.0f);
		/// <summary>
		/// Positions of the two pinned nodes, captured in AccomulateForces and written back in
		/// CalcNewPosition.
		/// </summary>
		Vector3[] anch = new Vector3[2];
		
		/// <summary>
		/// Nodes must be at least 5, because the update methods pin cloth[0,4] and
		/// cloth[0,Nodes-5].
		/// </summary>
		public Cloth(int Nodes,Device deviceForm)
		{
			
			NumOfNodes = Nodes;
			indices = new int[(NumOfNodes-1)*(NumOfNodes-1)*6];
			device = deviceForm;
		cloth = new Spring_Node[Nodes ,Nodes];
			
			for(int i=0;i<Cloth.NumOfNodes;i++)
			{
				for(int j=0;j<Cloth.NumOfNodes;j++)
				{
								
					cloth[i,j] =  new Spring_Node(max_neighbours);
				
				}
			}
			for(int i=0;i<Cloth.NumOfNodes;i++)
			{
				for(int j=0;j<Cloth.NumOfNodes;j++)
				{
				
					// Row i and column j sit 0.25 apart in Z and X on the plane Y = 3, so straight
					// rest lengths are 0.25 and diagonal ones are about 0.354.
					cloth[i,j].pos.X = (float)(j)/4;
					cloth[i,j].pos.Y =3;
					cloth[i,j].pos.Z = (float)(i)/4;
					cloth[i,j].v.X = 0;
					cloth[i,j].v.Y = 0;
					cloth[i,j].v.Z = 0;
					cloth[i,j].total_force.X = 0;
					cloth[i,j].total_force.Y = 0;
					cloth[i,j].total_force.Z = 0;
			
				}
			}
		
			// The l-then-m scan order must match AccomulateForces, so that inertial[k] and the
			// force loop's slot k refer to the same neighbour; edge and corner nodes fill fewer
			// slots.
			int k = 0;
			for(int i=0;i<Cloth.NumOfNodes;i++)
			{
					for(int j=0;j<Cloth.NumOfNodes;j++)
				{
					k=0;
				for(int l=0;l<Cloth.NumOfNodes;l++)
				{
					for(int m=0;m<Cloth.NumOfNodes;m++)
					{

						if(neigh(i,j,l,m) == true)
						{

						
							dist[k] = (float)Math.Sqrt(Math.Pow(cloth[i,j].pos.X-cloth[l,m].pos.X,2)+
								Math.Pow(cloth[i,j].pos.Y-cloth[l,m].pos.Y,2)+
								Math.Pow(cloth[i,j].pos.Z-cloth[l,m].pos.Z,2));
							cloth[i,j].inertial[k] = dist[k];
							k++;
						}
						
					}
				}
				}
			}

			

			// Holds one vertex per node and is rewritten every frame, hence Dynamic and WriteOnly.
			vb = new VertexBuffer(typeof (Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured),
				Cloth.NumOfNodes*Cloth.NumOfNodes,
				device,
				Usage.Dynamic | Usage.WriteOnly,
				Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured.Format, Pool.Default);
			// The direct call fills the buffer now; the handler refills it whenever Direct3D
			// raises Created for this Pool.Default buffer.
			vb.Created += new EventHandler(this.OnVertexBufferCreate);
			OnVertexBufferCreate(vb, null);			

			ib = new IndexBuffer(typeof(int), indices.Length, device, Usage.WriteOnly, Pool.Default);
			ib.Created += new EventHandler(this.OnIndexBufferCreate);
			OnIndexBufferCreate(ib, null);
			
		
		}
		/// <summary>
		/// True when (i,j) is one of the 8 cells around (l,m): each index differs by at most one,
		/// and they are not both equal.
		/// </summary>
		private bool neigh(int i,int j,int l,int m)
		{
			if(i == (l-1) && j == (m-1))
				return true;						
			else if(i == (l-1) && j == (m))
				return true;
			else if(i == (l -1) && j == (m+1))
				return true;
			else if(i == (l+1) && j == (m-1))
				return true;
			else if(i == (l+1) && j == (m))
				return true;
			else if(i == (l+1) && j == (m+1))			
				return true;
			else if(i == (l) && j == (m-1))			
				return true;
			else if(i == (l) && j == (m+1))			
				return true;
			else				
				return false;
		}
		
		/// <summary>
		/// Explicit integration: the new velocity is computed first and then used in the position
		/// step, so damping affects this frame's move.
		/// </summary>
		private void CalcNewPosition()
		{
			
			for(int i=0;i<NumOfNodes;i++)
			{
				for(int j=0;j<NumOfNodes;j++)
				{
					cloth[i,j].acc.X = cloth[i,j].total_force.X/mass - gravity.X;
					cloth[i,j].acc.Y = cloth[i,j].total_force.Y/mass - gravity.Y;
					cloth[i,j].acc.Z = cloth[i,j].total_force.Z/mass - gravity.Z;

					cloth[i,j].v.X += cloth[i,j].acc.X*timestep;
					cloth[i,j].v.Y += cloth[i,j].acc.Y*timestep;
					cloth[i,j].v.Z += cloth[i,j].acc.Z*timestep;

					cloth[i,j].v.X*=damping;
					cloth[i,j].v.Y*=damping;
					cloth[i,j].v.Z*=damping;
				
				
				
					Vector3 temp = cloth[i,j].v;//Derivative Function
					// A free node starting at rest gets v ≈ -9.8/60·0.99 ≈ -0.162, then moves
					// 0.5·9.8/3600 + 0.162/60 ≈ 0.0041 downward.
					cloth[i,j].pos.X =(float)(0.5*cloth[i,j].acc.X*timestep*timestep+temp.X*timestep+cloth[i,j].pos.X);
					cloth[i,j].pos.Y =(float)(0.5*cloth[i,j].acc.Y*timestep*timestep+temp.Y*timestep+cloth[i,j].pos.Y);
					cloth[i,j].pos.Z =(float)(0.5*cloth[i,j].acc.Z*timestep*timestep+temp.Z*timestep+cloth[i,j].pos.Z);
				}
			}
			// Puts the pinned nodes back where AccomulateForces found them, undoing this step's
			// integration for those two nodes.
			cloth[0,4].pos = anch[0];
			cloth[0,NumOfNodes-1-4].pos = anch[1];
			// Clears forces and accelerations so the next AccomulateForces starts from zero.
			for(int i=0;i<NumOfNodes;i++)
			{
				for(int j=0;j<NumOfNodes;j++)
				{
					cloth[i,j].total_force.X=0;
					cloth[i,j].total_force.Y=0;									
					cloth[i,j].total_force.Z=0;
					cloth[i,j].acc.X=0;
					cloth[i,j].acc.Y=0;
					cloth[i,j].acc.Z=0;
				}
			}

			
			// UpdateFrame calls CalcNormals after this, so the uploaded normals are the ones from
			// the previous frame.
			OnVertexBufferCreate(vb, null);

		}
		/// <summary>
		/// Builds each vertex normal as the sum of the unit normals of the triangles that touch the
		/// vertex, then normalises it.
		/// </summary>
		private void CalcNormals()
		{
			// The sums start from zero each frame; the last frame's normals would otherwise cancel
			// a corner's single triangle normal and leave 0/0.
			for(int i=0;i<NumOfNodes;i++)
				for(int j=0;j<NumOfNodes;j++)
					cloth[i,j].normal = new Vector3();
			// Here i walks columns and j walks rows, because the grid is read as cloth[j,i].
			for(int i = 0;i<NumOfNodes-1;i++)
			{
				for(int j=0;j<NumOfNodes-1;j++)
				{

					Vector3 a;
					Vector3 b;
					Vector3 Normal;
					Vector3 b1;
					Vector3 a1;
			
					a.X = cloth[j+1,i].pos.X - cloth[j,i].pos.X;
					a.Y = cloth[j+1,i].pos.Y - cloth[j,i].pos.Y;
					a.Z = cloth[j+1,i].pos.Z - cloth[j,i].pos.Z;
			
					b.X = cloth[j,i].pos.X - cloth[j+1,i+1].pos.X;
					b.Y = cloth[j,i].pos.Y - cloth[j+1,i+1].pos.Y;
					b.Z = cloth[j,i].pos.Z - cloth[j+1,i+1].pos.Z;
			
					// Cross product for triangle (j,i), (j+1,i), (j+1,i+1), scaled to unit length
					// below.
					Normal.X = (a.Y * b.Z - a.Z * b.Y);
					Normal.Y = (a.Z * b.X - a.X * b.Z);
					Normal.Z = (a.X * b.Y - a.Y * b.X);
			
					float temp =(float)Math.Sqrt(Math.Pow(Normal.X,2)+ Math.Pow(Normal.Y,2)+ Math.Pow(Normal.Z,2));
			
					Normal.X/=temp;
					Normal.Y/=temp;
					Normal.Z/=temp;
					
					// Each corner of the triangle receives its face normal.
					cloth[j+1,i].normal.X += Normal.X;
					cloth[j,i].normal.X += Normal.X;
					cloth[j+1,i+1].normal.X += Normal.X;

					cloth[j+1,i].normal.Y += Normal.Y;
					cloth[j,i].normal.Y += Normal.Y;
					cloth[j+1,i+1].normal.Y += Normal.Y;

					cloth[j+1,i].normal.Z += Normal.Z;
					cloth[j,i].normal.Z += Normal.Z;
					cloth[j+1,i+1].normal.Z += Normal.Z;
				
					b1.X = cloth[j,i+1].pos.X - cloth[j+1,i+1].pos.X;
					b1.Y = cloth[j,i+1].pos.Y - cloth[j+1,i+1].pos.Y;
					b1.Z = cloth[j,i+1].pos.Z - cloth[j+1,i+1].pos.Z;
			
					a1.X = cloth[j+1,i+1].pos.X - cloth[j,i].pos.X;
					a1.Y = cloth[j+1,i+1].pos.Y - cloth[j,i].pos.Y;
					a1.Z = cloth[j+1,i+1].pos.Z - cloth[j,i].pos.Z;
			
					// Second triangle of the cell: (j,i), (j+1,i+1), (j,i+1).
					Normal.X = (b1.Y * a1.Z - b1.Z * a1.Y);
					Normal.Y = (b1.Z * a1.X - b1.X * a1.Z);
					Normal.Z = (b1.X * a1.Y - b1.Y * a1.X);

					temp = (float)Math.Sqrt(Math.Pow(Normal.X,2)+ Math.Pow(Normal.Y,2)+ Math.Pow(Normal.Z,2));
					Normal.X/=temp;
					Normal.Y/=temp;
					Normal.Z/=temp;
					
					cloth[j,i+1].normal.X += Normal.X;
					cloth[j,i].normal.X += Normal.X;
					cloth[j+1,i+1].normal.X += Normal.X;

					cloth[j,i+1].normal.Y += Normal.Y;
					cloth[j,i].normal.Y += Normal.Y;
					cloth[j+1,i+1].normal.Y += Normal.Y;

					cloth[j,i+1].normal.Z += Normal.Z;
					cloth[j,i].normal.Z += Normal.Z;
					cloth[j+1,i+1].normal.Z += Normal.Z;
				
			
		}
			}
			// Dividing by the negated length flips the summed normal. On the flat starting grid
			// both face normals are (0,-1,0), so every vertex ends up with (0,1,0).
			for(int i=0;i<NumOfNodes;i++)
			{
				for(int j=0;j<NumOfNodes;j++)
				{
					float temp;
					temp =(float)(Math.Sqrt(Math.Pow(cloth[j,i].normal.X,2)+ Math.Pow(cloth[j,i].normal.Y,2)+ Math.Pow(cloth[j,i].normal.Z,2)));	
				
					cloth[j,i].normal.X/=-temp;
					cloth[j,i].normal.Y/=-temp;
					cloth[j,i].normal.Z/=-temp;
				}
			}

		}
		/// <summary>
		/// Hooke springs: each node sums -k·delta along the unit vector toward each neighbour. Only
		/// the node's own total is updated, so each spring is counted once from each end.
		/// </summary>
		private void AccomulateForces()
		{
			int k=0;
			for(int i = 0;i<NumOfNodes;i++)
			{
				for(int j=0;j<NumOfNodes;j++)
				{
					k=0;
				for(int l=0;l<NumOfNodes;l++)
				{
					for(int m=0;m<NumOfNodes;m++)
					{
						if(neigh(i,j,l,m)	== true	)
						{
							dist[k] = (float)Math.Sqrt(Math.Pow(cloth[i,j].pos.X-cloth[l,m].pos.X,2)+
								Math.Pow(cloth[i,j].pos.Y-cloth[l,m].pos.Y,2)+
								Math.Pow(cloth[i,j].pos.Z-cloth[l,m].pos.Z,2));
				
							force_dir[k].X = cloth[l,m].pos.X - cloth[i,j].pos.X;
							force_dir[k].Y = cloth[l,m].pos.Y - cloth[i,j].pos.Y;
							force_dir[k].Z = cloth[l,m].pos.Z - cloth[i,j].pos.Z;
							// Keeps the normalisation finite when two nodes coincide.
							if(dist[k] == 0)
								dist[k] = 0.00001f;
							force_dir[k].X/=dist[k];
							force_dir[k].Y/=dist[k];
							force_dir[k].Z/=dist[k];

							// With rest length 0.25 and distance 0.3, delta is -0.05, so the force
							// points toward the neighbour with magnitude 35.
							delta[k] = (cloth[i,j].inertial[k]-dist[k]);
					
						
							force[k].X = -Cloth.k*force_dir[k].X*delta[k];
							force[k].Y = -Cloth.k*force_dir[k].Y*delta[k];
							force[k].Z = -Cloth.k*force_dir[k].Z*delta[k];
					
					
							
							cloth[i,j].total_force.X+=force[k].X;
							cloth[i,j].total_force.Y+=force[k].Y;						
							cloth[i,j].total_force.Z+=force[k].Z;
						
							k++;
						}
					}
				}
				}
			}

			// Pinned nodes get zero spring force, and their positions are saved so CalcNewPosition
			// can restore them.
			anch[0] = cloth[0,4].pos;
			anch[1] = cloth[0,(NumOfNodes-1)-4].pos;
			cloth[0,(NumOfNodes-1)-4].total_force = new Vector3(0,0,0);
			cloth[0,(4)].total_force = new Vector3(0,0,0);
		}
		
		/// <summary>
		/// Vertex (i,j) has buffer index i·N + j, the same order OnVertexBufferCreate writes. For N
		/// = 10, the first cell gives triangles 0,1,11 and 0,11,10.
		/// </summary>
		private void OnIndexBufferCreate(object sender, EventArgs e)
		{
			IndexBuffer ib = (IndexBuffer)sender;
			
			int n=0;
			for(int i=0;i<NumOfNodes-1;i++)
			{
				for(int j=0;j<NumOfNodes-1;j++)
				{
			
					indices[n]=(j+i*NumOfNodes); n++;
					indices[n]=(j+1+i*NumOfNodes); n++;
					indices[n]=(j+1+(i+1)*NumOfNodes);n++;
			
				
			
					indices[n]=(j+i*NumOfNodes); n++;
					indices[n]=(j+1+(i+1)*NumOfNodes); n++;
					indices[n]=(j+(i+1)*NumOfNodes); n++;
				}
			}
			
			// The index buffer is written once; positions move, but the connectivity never
			// changes.
			ib.SetData(indices, 0, 0);
		}
		/// <summary>
		/// Copies node positions and normals into the vertex buffer in row-major order.
		/// </summary>
		private void OnVertexBufferCreate(object sender, EventArgs e)
		{
			VertexBuffer vb = (VertexBuffer)sender;
			CustomVertex.PositionNormalTextured[] verts = new CustomVertex.PositionNormalTextured[NumOfNodes*NumOfNodes];
			int index = 0;
			
			for(int i=0;i<NumOfNodes;++i)
			{
				for(int j=0;j<NumOfNodes;++j)
				{
					verts[index].Position = cloth[i,j].pos;
					// Texture coordinates run from 0 to (N-1)/N along each axis.
					verts[index].Tu = (float)i/NumOfNodes;
					verts[index].Tv = (float)j/NumOfNodes;			
					verts[index].Normal = cloth[i,j].normal;
					index++;
				}
			}
			vb.SetData(verts, 0, 0);
		}
		/// <summary>
		/// The order matters: forces must exist before integration, and AccomulateForces sets the
		/// anchor positions that CalcNewPosition restores.
		/// </summary>
		public void UpdateFrame()
		{
			AccomulateForces();
			CalcNewPosition();
			CalcNormals();
		}
		public void DrawCloth(Microsoft.DirectX.Direct3D.Texture Tex)
		{
			device.VertexFormat = Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured.Format;
			device.SetStreamSource(0, vb, 0);
			device.Indices = ib;
			device.Transform.World = Matrix.Multiply(device.Transform.World, Matrix.Translation(0,0,0));
			
			device.SetTexture(0, Tex);
			
			// Draws one triangle per three indices: N·N vertices and (N-1)²·2 triangles, so N = 10
			// gives 100 vertices and 162 triangles.
			device.DrawIndexedPrimitives(PrimitiveType.TriangleList,0,0,NumOfNodes*NumOfNodes,0,indices.Length/3);
		}

	}

}
