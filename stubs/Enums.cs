// Stand-in for the Managed DirectX Direct3D enumerations: the values the viewer uses.
namespace Microsoft.DirectX.Direct3D
{
    using System;

    public enum SwapEffect
    {
        Discard = 1
    }

    public enum DepthFormat
    {
        D16 = 80
    }

    public enum DeviceType
    {
        Hardware = 1
    }

    [Flags]
    public enum CreateFlags
    {
        HardwareVertexProcessing = 0x40
    }

    [Flags]
    public enum ClearFlags
    {
        /// <summary>
        /// Managed DirectX also defines ClearFlags.Stencil = 4, which this stub leaves out.
        /// </summary>
        Target = 1,
        ZBuffer = 2
    }

    public enum Cull
    {
        None = 1
    }

    [Flags]
    public enum Usage
    {
        WriteOnly = 8
    }

    public enum Pool
    {
        Default = 0
    }

    [Flags]
    public enum LockFlags
    {
        None = 0
    }

    public enum PrimitiveType
    {
        TriangleList = 4
    }

    [Flags]
    public enum VertexFormats
    {
        Position = 0x002,
        Normal = 0x010,
        Texture1 = 0x100
    }
}
