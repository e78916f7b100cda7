// Stands in for the Steam store's header images: part of ServiceStandIn, a small local replacement
// for the launcher's remote services, for trying and testing ULauncher. Renders a solid-colour PNG
// whose colour is derived from the app id, so no image files are needed.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace ServiceStandIn;

public static class Png
{
    /// <summary>
    /// Steam's header images are JPEG artwork. This returns a PNG of one flat colour instead.
    /// </summary>
    public static byte[] Solid(int width, int height, long seed)
    {
        var h = (uint)(seed * 2654435761L);
        byte[] rgb = [(byte)(40 + (h & 0x9F)), (byte)(40 + ((h >> 8) & 0x9F)), (byte)(40 + ((h >> 16) & 0x9F))];

        var raw = new byte[height * (1 + width * 3)];   // each row: filter byte 0, then RGB pixels
        for (var i = 0; i < raw.Length; i++)
        {
            var x = i % (1 + width * 3);
            raw[i] = x == 0 ? (byte)0 : rgb[(x - 1) % 3];
        }
        using var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal)) z.Write(raw);

        var ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
        ihdr[8] = 8; ihdr[9] = 2;   // 8-bit truecolour; compression, filter, interlace all 0

        using var png = new MemoryStream();
        png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] body)
    {
        var buf = new byte[12 + body.Length];
        BinaryPrimitives.WriteInt32BigEndian(buf, body.Length);
        Encoding.ASCII.GetBytes(type, buf.AsSpan(4));
        body.CopyTo(buf, 8);
        BinaryPrimitives.WriteUInt32BigEndian(buf.AsSpan(8 + body.Length), Crc32(buf.AsSpan(4, 4 + body.Length)));
        s.Write(buf);
    }

    static uint Crc32(ReadOnlySpan<byte> bytes)
    {
        var c = 0xFFFFFFFFu;
        foreach (var b in bytes)
        {
            c ^= b;
            for (var k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1)));
        }
        return ~c;
    }
}
