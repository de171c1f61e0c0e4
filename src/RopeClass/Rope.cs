/*
 * Simulates a hanging rope as a chain of point masses joined by springs, and defines the node type
 * that holds each mass's state. The constructor places the nodes in a straight line and stores
 * each node's rest distance to its one or two chain neighbours. AccomulateForces sums spring
 * forces and records the anchor position of node 0, and CalcNewPosition integrates velocity and
 * position, then pins node 0 back. Callers must run AccomulateForces before CalcNewPosition each
 * step.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RopeClass
{
	/// <summary>
	/// Per-node state; inertial[k] holds the rest length to the neighbour found in slot k.
	/// </summary>
	public class Spring_Node
	{
		public Vector3 pos;
		public Vector3 v;
		public Vector3 total_force;
		public Vector3 acc;
		public float[] inertial;

		public Spring_Node(int max_neighbours)
		{
			pos = new Vector3();
			v = new Vector3();
			total_force = new Vector3();
			acc = new Vector3();
			inertial = new float[max_neighbours];
		}
	}
	public class Rope
	{

		/// <summary>
		/// Each chain node has at most a left and a right neighbour.
		/// </summary>
		private const int max_neighbours=2;
		private const float k = 700;	
		public const float timestep = 1.0f/60.0f;
		public const float damping = 0.99f;
		public const float mass = 1.0f;
		public Spring_Node[] rope;
		public float[] delta = new float[max_neighbours];
		public float[] dist = new float[max_neighbours];
		public Vector3[] force = new Vector3[max_neighbours];
		public Vector3[] force_dir = new Vector3[max_neighbours];
		public Vector3 gravity = new Vector3(0.0f,9.8f,0.0f);
		private Vector3 anch = new Vector3();

		/// <summary>
		/// Nodes sit 0.25 apart along X at Y = 3, so every rest length is 0.25; at least one node
		/// is needed, because node 0 is always pinned.
		/// </summary>
		public Rope(int Nodes)
		{
			rope = new Spring_Node[Nodes];
			
			
			for(int i=0;i<rope.Length;i++)
			{
				rope[i] = new Spring_Node(max_neighbours);
			}
			for(int i=0;i<rope.Length;i++)
			{
				rope[i].pos.X = (float)(i)/4;
				rope[i].pos.Y = 3;
				rope[i].pos.Z = 0;
				rope[i].v.X = 0;
				rope[i].v.Y = 0;
				rope[i].v.Z = 0;
				rope[i].total_force.X = 0;
				rope[i].total_force.Y = 0;
				rope[i].total_force.Z = 0;
			
			
			}
			// Slot k restarts for each node; the end nodes have one neighbour and fill only slot
			// 0.
			int k = 0;
			for(int i=0;i<rope.Length;i++)
				
			{
				
				for(int j=0;j<rope.Length;j++)
				{
					if(neigh(i,j) == true)
					{
						dist[k] = (float)Math.Sqrt(Math.Pow(rope[i].pos.X-rope[j].pos.X,2)+
							Math.Pow(rope[i].pos.Y-rope[j].pos.Y,2)+
							Math.Pow(rope[i].pos.Z-rope[j].pos.Z,2));
						rope[i].inertial[k] = dist[k];
						k++;
					}
				}
				k=0;
			}
			
			
		}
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
		/// True for the nodes immediately before and after i in the chain.
		/// </summary>
		private bool neigh(int i,int l)
		{
			if( i == (l-1) || i == (l+1))

				return true;											
			else return false;
		}
		/// <summary>
		/// Same integration as the cloth's: velocity from acceleration, then damping, then position
		/// from the new velocity.
		/// </summary>
		public void CalcNewPosition()
		{
			
			for(int i=0;i<rope.Length;i++)
			{
				rope[i].acc.X = rope[i].total_force.X/mass - gravity.X;
				rope[i].acc.Y = rope[i].total_force.Y/mass - gravity.Y;
				rope[i].acc.Z = rope[i].total_force.Z/mass - gravity.Z;

				rope[i].v.X += rope[i].acc.X*timestep;
				rope[i].v.Y += rope[i].acc.Y*timestep;
				rope[i].v.Z += rope[i].acc.Z*timestep;

				rope[i].v.X*=damping;
				rope[i].v.Y*=damping;
				rope[i].v.Z*=damping;
				
				Vector3 temp = rope[i].v;//Derivative Function
				rope[i].pos.X =(float)(0.5*rope[i].acc.X*timestep*timestep+temp.X*timestep+rope[i].pos.X);
				rope[i].pos.Y =(float)(0.5*rope[i].acc.Y*timestep*timestep+temp.Y*timestep+rope[i].pos.Y);
				rope[i].pos.Z =(float)(0.5*rope[i].acc.Z*timestep*timestep+temp.Z*timestep+rope[i].pos.Z);
				
				
			}
			// Holds node 0 at the position AccomulateForces captured; if this runs first, node 0
			// is placed at the zero vector.
			rope[0].pos = anch;
				
			
			// Clears forces and accelerations for the next accumulation.
			for(int i=0;i<rope.Length;i++)
			{
				rope[i].total_force.X=0;
				rope[i].total_force.Y=0;									
				rope[i].total_force.Z=0;
				rope[i].acc.X=0;
				rope[i].acc.Y=0;
				rope[i].acc.Z=0;
			}

		}
		/// <summary>
		/// For each node, adds -k·(rest - distance) along the unit vector toward each neighbour; at
		/// distance 0.3, the pull is 700 × 0.05 = 35 toward the neighbour.
		/// </summary>
		public void AccomulateForces()
		{
			int k=0;
			for(int i = 0;i<rope.Length;i++)
			{
				k=0;
				
				for(int j=0;j<rope.Length;j++)
				{
					if(neigh(i,j) == true	)
					{
						dist[k] = (float)Math.Sqrt(Math.Pow(rope[i].pos.X-rope[j].pos.X,2)+
							Math.Pow(rope[i].pos.Y-rope[j].pos.Y,2)+
							Math.Pow(rope[i].pos.Z-rope[j].pos.Z,2));
				
						force_dir[k].X = rope[j].pos.X - rope[i].pos.X;
						force_dir[k].Y = rope[j].pos.Y - rope[i].pos.Y;
						force_dir[k].Z = rope[j].pos.Z - rope[i].pos.Z;
						// Avoids dividing by zero when two nodes coincide.
						if(dist[k] == 0)
							dist[k] = 0.00001f;
						force_dir[k].X/=dist[k];
						force_dir[k].Y/=dist[k];
						force_dir[k].Z/=dist[k];

						delta[k] = (rope[i].inertial[k]-dist[k]);
					
						force[k].X = -Rope.k*force_dir[k].X*delta[k];
						force[k].Y = -Rope.k*force_dir[k].Y*delta[k];
						force[k].Z = -Rope.k*force_dir[k].Z*delta[k];
					
					
							
						rope[i].total_force.X+=force[k].X;
						rope[i].total_force.Y+=force[k].Y;
						rope[i].total_force.Z+=force[k].Z;
						
						k++;
					}
				}
			}
			
			//Anchoring nodes
			anch = rope[0].pos;
			// Node 0 gets no spring force, so only gravity acts on it before CalcNewPosition
			// resets its position.
			rope[0].total_force = new Vector3(0,0,0);

	}
	
	
	}
}
