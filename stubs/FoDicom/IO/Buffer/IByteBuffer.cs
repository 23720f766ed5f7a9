// Replacement of fo-dicom (not served by NuGet): the bytes of an element value.
namespace Dicom.IO.Buffer
{
    public interface IByteBuffer
    {
        byte[] Data { get; }
    }
}
