// Stand-in for Managed DirectX 1.1, namespace Microsoft.DirectX.Direct3D with its D3DX parts (Font,
// Mesh): it draws nothing. The device keeps what the program hands it (transforms, render states,
// material, lights, stream source, indices, textures), and the buffers keep the data set on them,
// so what the program computed can be read back.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1 }

    [Flags]
    public enum CreateFlags { HardwareVertexProcessing = 0x40 }

    public enum SwapEffect { Discard = 1 }

    public enum DepthFormat { D16 = 80 }

    [Flags]
    public enum ClearFlags { Target = 1, ZBuffer = 2 }

    public enum Cull { None = 1 }

    public enum LightType { Point = 1, Spot = 2, Directional = 3 }

    public enum TransformType { View = 2, Projection = 3, World = 256 }

    [Flags]
    public enum Usage { None = 0, WriteOnly = 0x8, Dynamic = 0x200 }

    public enum Pool { Default = 0, Managed = 1 }

    [Flags]
    public enum LockFlags { None = 0 }

    public enum PrimitiveType { TriangleList = 4 }

    public enum Blend { SourceAlpha = 5, InvSourceAlpha = 6 }

    [Flags]
    public enum VertexFormats { Position = 0x2, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
    }

    public class Device
    {
        private readonly VertexBuffer[] streamSources = new VertexBuffer[16];
        private readonly BaseTexture[] textures = new BaseTexture[8];

        /// <summary>
        /// Adapter, device type, flags and presentation parameters are all ignored, so creating a
        /// device never fails here as it can on real hardware.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            Transform = new Transforms();
            RenderState = new RenderStates();
            Lights = new Light[8];
            for (int i = 0; i < Lights.Length; i++)
                Lights[i] = new Light();
            // A real device resets its back buffer to the window's new size unless this is cancelled.
            renderWindow.Resize += delegate { if (DeviceResizing != null) DeviceResizing(this, new CancelEventArgs()); };
        }

        public event CancelEventHandler DeviceResizing;

        public Transforms Transform { get; private set; }
        public RenderStates RenderState { get; private set; }
        public Material Material { get; set; }
        public Light[] Lights { get; private set; }
        public VertexFormats VertexFormat { get; set; }
        public IndexBuffer Indices { get; set; }

        public Caps DeviceCaps
        {
            get { return new Caps(); }
        }

        public void SetTransform(TransformType state, Matrix matrix)
        {
            if (state == TransformType.World)
                Transform.World = matrix;
            else if (state == TransformType.View)
                Transform.View = matrix;
            else
                Transform.Projection = matrix;
        }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
            // The offset is ignored; a real device starts reading the stream at offsetInBytes.
            streamSources[streamNumber] = streamData;
        }

        public VertexBuffer GetStreamSource(int streamNumber)
        {
            return streamSources[streamNumber];
        }

        public void SetTexture(int stage, BaseTexture texture)
        {
            textures[stage] = texture;
        }

        public BaseTexture GetTexture(int stage)
        {
            return textures[stage];
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount) { }
        public void Present() { }
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    public class RenderStates
    {
        public Cull CullMode;
        public bool Lighting;
        public Color Ambient;
        public float PointSize;
        public Blend SourceBlend;
        public Blend DestinationBlend;
        public bool AlphaBlendEnable;
    }

    public struct Material
    {
        public Color Diffuse { get; set; }
        public Color Ambient { get; set; }
        public Color Specular { get; set; }
    }

    public class Light
    {
        public LightType Type;
        public bool Enabled;
        public Color Diffuse;
        public Color Ambient;
        public Vector3 Position;
        public Vector3 Direction;
        public float Range;
        public float Falloff;
        public float Attenuation0;
        public float Attenuation1;
        public float Attenuation2;
        public float InnerConeAngle;
        public float OuterConeAngle;

        // Nothing is lit here, so the settings above already are all there is to apply.
        public void Update() { }
    }

    public struct Caps
    {
        public VertexProcessingCaps VertexProcessingCaps
        {
            get { return new VertexProcessingCaps(); }
        }
    }

    public struct VertexProcessingCaps
    {
        public bool SupportsPositionalLights
        {
            // Always true in this stub, whereas the real device reports whether the hardware
            // supports positional lights.
            get { return true; }
        }
    }

    public class CustomVertex
    {
        public struct PositionNormalTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
            public Vector3 Position;
            public Vector3 Normal;
            public float Tu;
            public float Tv;
        }

        public struct PositionNormalColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
            public Vector3 Position;
            public Vector3 Normal;
            public int Color;
        }
    }

    public class Resource
    {
        // No device is lost or reset here, so nothing is ever recreated and no handler is kept.
        public event EventHandler Created { add { } remove { } }
    }

    /// <summary>
    /// A vertex or index buffer; Data is the array last given to SetData.
    /// </summary>
    public class GraphicsBuffer : Resource
    {
        public object Data { get; private set; }

        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            // Keeps a reference to the caller's array and ignores lockAtOffset, whereas the real
            // buffer copies the data at that offset, so later changes to the array show in Data
            // here.
            Data = data;
        }
    }

    public class VertexBuffer : GraphicsBuffer
    {
        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool) { }
    }

    public class IndexBuffer : GraphicsBuffer
    {
        public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool) { }
    }

    public class BaseTexture : Resource { }

    public class Texture : BaseTexture
    {
        public Texture(Device device, Bitmap image, Usage usage, Pool pool)
        {
            Size = image.Size;
        }

        public Size Size { get; private set; }
    }

    public class Sprite { }

    public class Font
    {
        public Font(Device device, System.Drawing.Font font) { }

        /// <summary>
        /// Always returns 0 and draws nothing; the real method returns the height of the drawn
        /// text.
        /// </summary>
        public int DrawText(Sprite sprite, string text, Point position, Color color)
        {
            return 0;
        }
    }

    public class Mesh
    {
        /// <summary>
        /// Returns an empty mesh with no geometry, where the real call builds the cylinder's
        /// vertices.
        /// </summary>
        public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks)
        {
            return new Mesh();
        }

        public static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            return new Mesh();
        }
    }
}
