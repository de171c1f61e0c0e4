using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;	// for Color

namespace SmokeClass
{
    /// <summary>
    /// Grid node holding position, normal and colour. The r, g, b fields sit alongside the color
    /// field.
    /// </summary>
    public class Smoke_Node // similar to d3dnode
    {
        public Vector3 pos;  // position in 3D
        public Vector3 normal;        // normal for lighting
        public int r; //color
        public int g;
        public int b;
        public Color color;

        public Smoke_Node()
        {
            pos = new Vector3();
            color = new Color();
        }

    }
}
