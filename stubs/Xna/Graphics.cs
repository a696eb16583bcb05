// Stand-in for XNA Framework 3.1: the graphics device. Nothing is rendered: clears, render targets,
// clip planes and primitives are accepted and drawn nowhere; render states are only kept.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat
    {
        Color,
        Single
    }

    public enum MultiSampleType
    {
        None
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
        Stencil = 4
    }

    public enum CubeMapFace
    {
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ
    }

    public enum CullMode
    {
        CullClockwiseFace,
        CullCounterClockwiseFace
    }

    public enum CompareFunction
    {
        Always,
        Equal,
        Greater,
        LessEqual
    }

    public enum StencilOperation
    {
        Keep,
        Replace
    }

    [Flags]
    public enum ColorWriteChannels
    {
        None = 0,
        All = 15
    }

    public enum Blend
    {
        SourceAlpha,
        InverseSourceAlpha
    }

    public enum BlendFunction
    {
        Add
    }

    public enum PrimitiveType
    {
        PointList
    }

    public enum VertexElementFormat
    {
        Single,
        Vector3,
        Color
    }

    public enum VertexElementMethod
    {
        Default
    }

    public enum VertexElementUsage
    {
        Position,
        Normal,
        Color,
        TextureCoordinate
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
        }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public MultiSampleType MultiSampleType;
        public int MultiSampleQuality;
    }

    public struct Viewport
    {
        public int Width;
        public int Height;
    }

    public class DisplayMode
    {
        public SurfaceFormat Format;
    }

    /// <summary>
    /// Each state starts at its type's default here (depth writes off, no colour channels written,
    /// clockwise faces culled), whereas a new XNA device starts with depth writes on, all channels
    /// written and counter-clockwise faces culled.
    /// </summary>
    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public CullMode CullMode { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public CompareFunction DepthBufferFunction { get; set; }
        public bool StencilEnable { get; set; }
        public CompareFunction StencilFunction { get; set; }
        public StencilOperation StencilPass { get; set; }
        public int ReferenceStencil { get; set; }
        public ColorWriteChannels ColorWriteChannels { get; set; }
    }

    public class ClipPlane
    {
        public Plane Plane { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class GraphicsDevice
    {
        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; private set; }
        public DisplayMode DisplayMode { get; private set; }
        public RenderState RenderState { get; private set; }
        public ClipPlane[] ClipPlanes { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        internal GraphicsDevice(int width, int height)
        {
            PresentationParameters = new PresentationParameters { BackBufferWidth = width, BackBufferHeight = height };
            Viewport = new Viewport { Width = width, Height = height };
            DisplayMode = new DisplayMode();
            RenderState = new RenderState();
            // Only ClipPlanes[0] exists here, while XNA's device has six clip planes, so a higher
            // index throws only in this stub.
            ClipPlanes = new ClipPlane[] { new ClipPlane() };
        }

        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTargetCube renderTarget, CubeMapFace faceType)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }
    }

    /// <summary> A texture of a size; its pixels are blank until SetData fills them. </summary>
    public class Texture2D
    {
        Array data;

        public int Width { get; private set; }
        public int Height { get; private set; }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            Width = width;
            Height = height;
        }

        public void SetData<T>(T[] data) where T : struct
        {
            this.data = (T[])data.Clone();
        }

        public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            Rectangle r = rect ?? new Rectangle(0, 0, Width, Height);
            T[] pixels = this.data as T[];
            for (int i = 0; i < elementCount; i++) {
                int pixel = (r.Y + i / r.Width) * Width + r.X + i % r.Width;
                data[startIndex + i] = (pixels != null) ? pixels[pixel] : default(T);
            }
        }
    }

    public class TextureCube
    {
    }

    public class RenderTarget2D
    {
        readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
            texture = new Texture2D(graphicsDevice, width, height);
        }

        /// <summary>
        /// The texture stays blank here whatever was drawn to the target, so reading it back gives
        /// default pixels, unlike XNA, which returns the rendered image.
        /// </summary>
        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    public class RenderTargetCube
    {
        readonly TextureCube texture = new TextureCube();

        public RenderTargetCube(GraphicsDevice graphicsDevice, int size, int numberLevels,
            SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
        {
        }

        public TextureCube GetTexture()
        {
            return texture;
        }
    }
}
