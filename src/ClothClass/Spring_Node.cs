using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Windows.Forms;
using MyDirectXAppDevice.Properties;
using SmokeClass;

namespace ClothClass
{
    //helper class, all nodes are made of this
    public class Spring_Node
    {
        /// <summary>
        /// Per-node state for a mass-spring simulation; each node stores its own force, velocity
        /// and acceleration.
        /// </summary>
        public Vector3 pos;         /* position of mass point */
        public Vector3 v;           /* velocity               */
        public Vector3 total_force; /* total force acting on point */
        public Vector3 acc;           /* acceleration           */
        public Vector3 normal;      /* sum of normals of surrounding triangles */

        public float[] inertial;

        public Spring_Node(int max_neighbours)
        {
            pos = new Vector3();
            v = new Vector3();
            total_force = new Vector3();
            acc = new Vector3();
            // There is one inertial slot for each possible neighbour, so max_neighbours must cover
            // the largest neighbour count of any node.
            inertial = new float[max_neighbours];
        }
    }
}
