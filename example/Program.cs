/*
 * Parses args[0] as an int key into a four-byte buffer and prints both connection IDs, computed
 * from the file named in args[1] if one is given.
 */
using System;

namespace VTBitConverter.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            byte[] buffer = new byte[4];
            BitConverter.GetBytes(int.Parse(args[0]), buffer, 0);
            // Fully qualified because unqualified BitConverter in this namespace resolves to the
            // project's class, not the system one.
            Console.WriteLine("key bytes: " + System.BitConverter.ToString(buffer));
            int id = args.Length > 1 ? BitConverter.GetNetConnectionID(buffer, 0, args[1]) : BitConverter.GetNetConnectionID(buffer, 0);
            Console.WriteLine("GetNetConnectionID: " + id);
            int[] ids = args.Length > 1 ? BitConverter.GetNetConnectionID2(buffer, 0, args[1]) : BitConverter.GetNetConnectionID2(buffer, 0);
            Console.WriteLine("GetNetConnectionID2: " + string.Join(" ", ids));
        }
    }
}
