/*
 * Reads a stream from its current position to the end into a byte array.
 */
namespace TalviBex.Utils
{
    public static class ImageUtils
    {
        public static async Task<byte[]> ReadFully(Stream input)
        {
            using var memoryStream = new MemoryStream();
            await input.CopyToAsync(memoryStream);
            return memoryStream.ToArray();
        }
    }
}
