/*
 * Writes and reads length-prefixed int and bool arrays in a compact form, on top of BinaryWriter
 * and BinaryReader with UTF-8 text. Ints use the 7-bit variable-length encoding, so values 0 to
 * 127 take one byte and negative values take five. Bools are packed eight to a byte, first element
 * in the high bit, with the last byte only partly filled. No type tags are stored, so a Reader
 * must call the matching Read methods in the same order the Writer used.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public static class BinarySerialization
{
    public class Writer : BinaryWriter
    {
        public Writer(Stream stream) : base(stream, Encoding.UTF8) { }

        public void WriteCompactIntArray(IList<int> array)
        {
            int length = array.Count;
            Write7BitEncodedInt(length);
            for (int i = 0; i < length; ++i)
                Write7BitEncodedInt(array[i]);
        }

        public void WriteCompactBoolArray(bool[] array)
        {
            Write7BitEncodedInt(array.Length);
            // Example: 11 bools give numBytes 1 and remainder 3, so two data bytes follow the
            // length.
            int numBytes = array.Length / 8;
            int remainder = array.Length % 8;
            for (int i = 0; i < numBytes; ++i)
            {
                // ofs is i * 8, the first element packed into this byte.
                int ofs = i << 3;
                int b = 
                    (array[ofs + 0] ? 0x80 : 0x00) |
                    (array[ofs + 1] ? 0x40 : 0x00) |
                    (array[ofs + 2] ? 0x20 : 0x00) |
                    (array[ofs + 3] ? 0x10 : 0x00) |
                    (array[ofs + 4] ? 0x08 : 0x00) |
                    (array[ofs + 5] ? 0x04 : 0x00) |
                    (array[ofs + 6] ? 0x02 : 0x00) |
                    (array[ofs + 7] ? 0x01 : 0x00);
                Write((byte)b);
            }
            if (remainder > 0)
            {
                // b moves down from 0x80, one bit per leftover element, and the low bits stay
                // zero; with remainder 3 only 0x80, 0x40 and 0x20 can be set.
                int b = 0x80, t = 0;
                for (int i = 0; i < remainder; ++i)
                {
                    t |= array[(numBytes << 3) + i] ? b : 0;
                    b >>= 1;
                }
                Write((byte)t);
            }
        }
    }

    public class Reader : BinaryReader
    {
        public Reader(Stream stream) : base(stream, Encoding.UTF8) { }

        public int[] ReadCompactIntArray()
        {
            // The count written by WriteCompactIntArray comes first and sets the array size.
            int length = Read7BitEncodedInt();
            int[] array = new int[length];
            for (int i = 0; i < length; ++i)
                array[i] = Read7BitEncodedInt();
            return array;
        }

        public bool[] ReadCompactBoolArray()
        {
            int length = Read7BitEncodedInt();
            int numBytes = length / 8;
            int remainder = length % 8;
            bool[] array = new bool[length];
            int pos = 0;
            // The writer emitted length / 8 bytes rounded up, e.g. 11 bools give 2 bytes.
            int requestBytes = numBytes + (remainder > 0 ? 1 : 0);
            byte[] rawBytes = new byte[requestBytes];
            Read(rawBytes, 0, requestBytes);
            for (int i = 0; i < numBytes; ++i)
            {
                int value = rawBytes[i];
                array[pos++] = (value & 0x80) == 0x80;
                array[pos++] = (value & 0x40) == 0x40;
                array[pos++] = (value & 0x20) == 0x20;
                array[pos++] = (value & 0x10) == 0x10;
                array[pos++] = (value & 0x08) == 0x08;
                array[pos++] = (value & 0x04) == 0x04;
                array[pos++] = (value & 0x02) == 0x02;
                array[pos++] = (value & 0x01) == 0x01;
            }
            if (remainder > 0)
            {
                // last byte
                byte value = rawBytes[numBytes];
                int b = 0x80;
                // Stopping at length skips the zero padding bits the writer left in the last byte.
                while (pos < length)
                {
                    array[pos++] = (value & b) == b;
                    b >>= 1;
                }
            }
            return array;
        }
    }
}
