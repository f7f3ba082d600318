// Replacement for the maker's CalabashShare library, which is not in the repo: the named shared-memory
// block through which the parts hand an image to the OBS plugin (not in the repo either).
//
// Block layout written by ShareBLL.SendBitmapFile, all integers 32-bit little-endian:
//   offset  0  para1   (duration in seconds, -1 for the placeholder image)
//   offset  4  para2   (play id, sent back as wParam of window message 1056; -1 for the placeholder)
//   offset  8  para3   (left, pixels)
//   offset 12  para4   (top, pixels)
//   offset 16  width   (pixels)
//   offset 20  height  (pixels)
//   offset 24  byte length n of the path
//   offset 28  the image file path, n bytes of UTF-16LE, then a 0 char
using System;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace CalabashShare
{
    /// <summary>
    /// A named memory-mapped block of a fixed size.
    /// </summary>
    public class ShareMemory
    {
        internal readonly int size;
        private MemoryMappedFile file;
        internal MemoryMappedViewAccessor accessor;

        public ShareMemory(string name, int size)
        {
            this.size = size;
            file = MemoryMappedFile.CreateOrOpen(name, size);
            accessor = file.CreateViewAccessor(0, size);
        }
    }

    public class ShareBitmapFileModel
    {
        public string path;
        public int para1;
        public int para2;
        public int para3;
        public int para4;
        public int width;
        public int height;

        public ShareBitmapFileModel(string path)
        {
            this.path = path;
        }
    }

    public class ShareBLL
    {
        /// <summary>
        /// The category only labels what the block carries; the name alone identifies it.
        /// </summary>
        public enum Category
        {
            ADV,
            end_image,
            CalabashObsPlugin_WpfSocket
        }

        public static ShareMemory GenerateShareMemory(Category category, string name, int size)
        {
            return new ShareMemory(name, size);
        }

        /// <summary>
        /// Writes the model into the block as laid out at the top of this file; with clear, the
        /// whole block is zeroed first. A path too long for the block is not written.
        /// </summary>
        public static void SendBitmapFile(ShareMemory memory, ShareBitmapFileModel model, bool clear)
        {
            byte[] path = Encoding.Unicode.GetBytes(model.path);
            if (28 + path.Length + 2 > memory.size)
                return;
            lock (memory)
            {
                if (clear)
                    memory.accessor.WriteArray(0, new byte[memory.size], 0, memory.size);
                int[] values = { model.para1, model.para2, model.para3, model.para4, model.width, model.height, path.Length };
                for (int i = 0; i < values.Length; i++)
                    memory.accessor.Write(i * 4, values[i]);
                memory.accessor.WriteArray(28, path, 0, path.Length);
                memory.accessor.Write(28 + path.Length, (short)0);
                memory.accessor.Flush();
            }
        }
    }
}
