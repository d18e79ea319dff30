// Stand-in for the Managed DirectX exceptions: the ones the viewer catches.
namespace Microsoft.DirectX
{
    using System;

    /// <summary>
    /// The base of every error a DirectX call reports.
    /// </summary>
    public class DirectXException : Exception
    {
    }
}

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>
    /// A call was made that the device cannot take in its present state.
    /// </summary>
    public class InvalidCallException : DirectXException
    {
    }

    /// <summary>
    /// A file or buffer holds data that cannot be read, such as an image that does not decode.
    /// </summary>
    public class InvalidDataException : DirectXException
    {
    }

    /// <summary>
    /// The device does not offer what was asked of it.
    /// </summary>
    public class NotAvailableException : DirectXException
    {
    }

    /// <summary>
    /// The device has no room left for a resource.
    /// </summary>
    public class OutOfVideoMemoryException : DirectXException
    {
    }
}
