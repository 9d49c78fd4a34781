/*
 * Writes int, float, long, double and ulong values into a caller's byte array in the machine's
 * native byte order, and derives numbers from an assembly file using an int key read from a
 * buffer. Each writer copies through one shared static scratch array per width and holds a lock on
 * it for the whole write, so concurrent callers cannot mix their bytes. The key-based methods read
 * four bytes at startIdx as the key, then either sum every whole int in the file modulo that key
 * or hash the file with an HMAC keyed by it.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace VTBitConverter
{
    public static class BitConverter
    {
        public static unsafe void GetBytes(int value, byte[] buffer, int startIdx)
        {
            // Needs four bytes from startIdx to the end: for example, Length 10 with startIdx 7
            // leaves 3 bytes and throws.
            if (buffer.Length - startIdx < 4)
            {
                throw new ArgumentException("The provided buffer and startIdx do not leave enough room for the bytes!  We need room for 4 bytes.");
            }
            lock (BitConverter.converterBuffer_4)
            {
                fixed (byte* ptr = &BitConverter.converterBuffer_4[0])
                {
                    *(int*)ptr = value;
                }
                Buffer.BlockCopy(BitConverter.converterBuffer_4, 0, buffer, startIdx, 4);
            }
        }

        public static unsafe void GetBytes(float value, byte[] buffer, int startIdx)
        {
            // Reinterprets the float's raw bits as an int with no numeric conversion, so the exact
            // bit pattern is written.
            BitConverter.GetBytes(*(int*)(&value), buffer, startIdx);
        }

        public static unsafe void GetBytes(long value, byte[] buffer, int startIdx)
        {
            if (buffer.Length - startIdx < 8)
            {
                throw new ArgumentException("The provided buffer and startIdx do not leave enough room for the bytes!  We need room for 8 bytes.");
            }
            lock (BitConverter.converterBuffer_8)
            {
                fixed (byte* ptr = &BitConverter.converterBuffer_8[0])
                {
                    *(long*)ptr = value;
                }
                Buffer.BlockCopy(BitConverter.converterBuffer_8, 0, buffer, startIdx, 8);
            }
        }

        public static unsafe void GetBytes(double value, byte[] buffer, int startIdx)
        {
            BitConverter.GetBytes(*(long*)(&value), buffer, startIdx);
        }

        public static void GetBytes(ulong value, byte[] buffer, int startIdx)
        {
            // The cast keeps all 64 bits, so values above long.MaxValue produce the same bytes as
            // their ulong form.
            BitConverter.GetBytes((long)value, buffer, startIdx);
        }

        public static int GetNetConnectionID(byte[] buffer, int startIdx)
        {
            // The assembly is looked up here, so the file read is that of the code calling this
            // overload.
            return BitConverter.GetNetConnectionID(buffer, startIdx, System.Reflection.Assembly.GetCallingAssembly().Location);
        }

        public static int GetNetConnectionID(byte[] buffer, int startIdx, string assyPath)
        {
            int key = System.BitConverter.ToInt32(buffer, startIdx);
            int sum = 0;
            // If the file is missing, the result is 0 instead of an exception.
            if (File.Exists(assyPath))
            {
                using (FileStream fileStream = File.Open(assyPath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader binaryReader = new BinaryReader(fileStream))
                    {
                        // CanRead stays true while the stream is open, so only end of stream stops
                        // the loop; any 1 to 3 trailing bytes after the last whole int are
                        // skipped.
                        while (fileStream.CanRead)
                        {
                            try
                            {
                                // C# remainder takes the sign of the file value, so each term lies
                                // strictly between -key and key in magnitude.
                                sum += binaryReader.ReadInt32() % key;
                            }
                            catch (EndOfStreamException)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return sum;
        }

        public static int[] GetNetConnectionID2(byte[] buffer, int startIdx)
        {
            return BitConverter.GetNetConnectionID2(buffer, startIdx, System.Reflection.Assembly.GetCallingAssembly().Location);
        }

        public static int[] GetNetConnectionID2(byte[] buffer, int startIdx, string assyPath)
        {
            int key = System.BitConverter.ToInt32(buffer, startIdx);
            byte[] hash;
            using (HMAC hmac = HMAC.Create())
            {
                // Unlike the summing overload, a missing file throws here.
                using (FileStream fileStream = File.OpenRead(assyPath))
                {
                    hmac.Key = System.BitConverter.GetBytes(key);
                    hash = hmac.ComputeHash(fileStream);
                }
            }
            int[] ids = new int[5];
            for (int i = 0; i < ids.Length; i++)
            {
                // Splits the hash into five consecutive 4-byte ints at offsets 0, 4, 8, 12 and 16.
                ids[i] = System.BitConverter.ToInt32(hash, i * sizeof(int));
            }
            return ids;
        }

        /// <summary>
        /// Scratch arrays shared by all callers; the locks in GetBytes guard them.
        /// </summary>
        private static byte[] converterBuffer_4 = new byte[4];

        private static byte[] converterBuffer_8 = new byte[8];
    }
}
