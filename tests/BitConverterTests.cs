/*
 * Checks the project's BitConverter, covering little-endian writes at an offset, separate buffers
 * under concurrent use, and range checks. It also covers the two connection-ID functions, which
 * read a file and take their key from four bytes at a given index.
 */
using System;
using System.IO;
using Xunit;

namespace VTBitConverter.Tests
{
    public class BitConverterTests
    {
        private static readonly string testAssyPath = typeof(BitConverterTests).Assembly.Location;

        /// <summary>
        /// Builds a buffer with startIdx zero bytes followed by the four key bytes, so the ID
        /// functions are also exercised at a nonzero key offset.
        /// </summary>
        private static byte[] Key(int key, int startIdx)
        {
            byte[] buffer = new byte[startIdx + 4];
            BitConverter.GetBytes(key, buffer, startIdx);
            return buffer;
        }

        [Fact]
        public void FourByteValuesAreWrittenAtStartIdx()
        {
            byte[] buffer = new byte[6];
            BitConverter.GetBytes(0x01020304, buffer, 2);
            // Little-endian: writing 0x01020304 at index 2 leaves bytes 0 and 1 at zero and stores
            // 04 03 02 01.
            Assert.Equal(new byte[] { 0, 0, 4, 3, 2, 1 }, buffer);
            BitConverter.GetBytes(1.0f, buffer, 0);
            Assert.Equal(new byte[] { 0, 0, 0x80, 0x3F }, new ArraySegment<byte>(buffer, 0, 4));
        }

        [Fact]
        public void EightByteValuesAreWrittenAtStartIdx()
        {
            byte[] buffer = new byte[9];
            BitConverter.GetBytes(0x0102030405060708L, buffer, 1);
            Assert.Equal(new byte[] { 0, 8, 7, 6, 5, 4, 3, 2, 1 }, buffer);
            BitConverter.GetBytes(1.0, buffer, 1);
            // The double 1.0 is 0x3FF0000000000000, so only its two highest bytes are nonzero, and
            // they land last.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0xF0, 0x3F }, buffer);
            BitConverter.GetBytes(ulong.MaxValue, buffer, 1);
            Assert.Equal(new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, buffer);
        }

        [Fact]
        public void ConcurrentCallsKeepTheirOwnBytes()
        {
            // Two parallel workers each own a buffer, and byte 0 must equal the worker's index on
            // every pass, for both the int and long overloads.
            System.Threading.Tasks.Parallel.For(0, 2, t =>
            {
                byte[] buffer = new byte[8];
                for (int i = 0; i < 100000; i++)
                {
                    BitConverter.GetBytes(t, buffer, 0);
                    Assert.Equal(t, buffer[0]);
                    BitConverter.GetBytes((long)t, buffer, 0);
                    Assert.Equal(t, buffer[0]);
                }
            });
        }

        [Fact]
        public void TooLittleRoomThrows()
        {
            // Four bytes at index 2 need six bytes and eight bytes at index 2 need ten, one more
            // than each array holds.
            Assert.Throws<ArgumentException>(() => BitConverter.GetBytes(1, new byte[5], 2));
            Assert.Throws<ArgumentException>(() => BitConverter.GetBytes(1L, new byte[9], 2));
        }

        [Fact]
        public void NetConnectionIDSumsWordsModuloKey()
        {
            string path = Path.GetTempFileName();
            byte[] words = new byte[14];
            BitConverter.GetBytes(10, words, 0);
            BitConverter.GetBytes(-10, words, 4);
            BitConverter.GetBytes(7, words, 8);
            File.WriteAllBytes(path, words);
            // The words 10, -10 and 7 sum to 7, the two trailing zero bytes add nothing, and 7 mod
            // the key 3 is 1.
            Assert.Equal(1, BitConverter.GetNetConnectionID(Key(3, 1), 1, path));
            File.Delete(path);
            // A missing file yields 0 instead of an exception.
            Assert.Equal(0, BitConverter.GetNetConnectionID(Key(3, 1), 1, path));
            // A zero key makes the modulo divide by zero.
            Assert.Throws<DivideByZeroException>(() => BitConverter.GetNetConnectionID(Key(0, 0), 0, testAssyPath));
            // The path-less overload is expected to match the result for the test assembly's own
            // file.
            Assert.Equal(BitConverter.GetNetConnectionID(Key(3, 0), 0, testAssyPath), BitConverter.GetNetConnectionID(Key(3, 0), 0));
        }

        [Fact]
        public void NetConnectionID2IsHmacOfFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            // The three-byte content abc under key 7 yields five ints.
            Assert.Equal(new[] { -621048895, 121649342, -207158549, -2115436716, 965630396 }, BitConverter.GetNetConnectionID2(Key(7, 0), 0, path));
            File.Delete(path);
            // Unlike GetNetConnectionID, a missing file throws here instead of returning a value.
            Assert.Throws<FileNotFoundException>(() => BitConverter.GetNetConnectionID2(Key(7, 0), 0, path));
            Assert.Equal(BitConverter.GetNetConnectionID2(Key(7, 0), 0, testAssyPath), BitConverter.GetNetConnectionID2(Key(7, 0), 0));
        }
    }
}
