// Stand-in for the maker's SysaLix.Imaging.Files library (absent): the raw image file, written
// as a small header (tag, width, height, format name) and the packed rows, gzip-compressed on request.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SysaLix.Imaging.Files
{
    public static class FileHelper
    {
        const string Tag = "RAWIMG1";

        public static void SaveLORVILORRawFile(this IBitmapData data, string fileName, bool compress)
        {
            using (var file = File.Create(fileName))
            {
                file.WriteByte(compress ? (byte)1 : (byte)0);
                using (var stream = compress ? (Stream)new GZipStream(file, CompressionLevel.Fastest) : file)
                using (var writer = new BinaryWriter(stream, Encoding.UTF8))
                {
                    writer.Write(Tag);
                    writer.Write(data.Width);
                    writer.Write(data.Height);
                    writer.Write(data.PixelFormat.Name);
                    var row = new byte[(data.Width * data.PixelFormat.BitsPerPixel + 7) / 8];
                    for (int y = 0; y < data.Height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                        writer.Write(row);
                    }
                }
            }
        }

        public static BitmapData LoadLORVILORRawFile(string fileName)
        {
            using (var file = File.OpenRead(fileName))
            {
                var compressed = file.ReadByte() == 1;
                using (var stream = compressed ? (Stream)new GZipStream(file, CompressionMode.Decompress) : file)
                using (var reader = new BinaryReader(stream, Encoding.UTF8))
                {
                    if (reader.ReadString() != Tag) throw new InvalidDataException("不是原始图像文件：" + fileName);
                    var width = reader.ReadInt32();
                    var height = reader.ReadInt32();
                    var formatName = reader.ReadString();
                    var format = PixelFormatInfo.All.First(f => f.Name == formatName);
                    var data = new BitmapData(width, height, format, true);
                    var rowLength = (width * format.BitsPerPixel + 7) / 8;
                    for (int y = 0; y < height; y++)
                    {
                        var row = reader.ReadBytes(rowLength);
                        if (row.Length != rowLength) { data.Dispose(); throw new EndOfStreamException(fileName); }
                        Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, rowLength);
                    }
                    return data;
                }
            }
        }
    }
}
