// Replacement of fo-dicom (not served by NuGet): an element value held in memory.
namespace Dicom.IO.Buffer
{
    public sealed class MemoryByteBuffer : IByteBuffer
    {
        public MemoryByteBuffer(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}
