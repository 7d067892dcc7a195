using System;
using System.Text;
using System.IO;

using Brewing.FileLayout.Promash;

namespace Brewing.Transforms.RecToXML
{
    /// <summary>
    /// This class overloads the binary reader object when reading the record files.  This is required because of the value string padding.
    /// Each Size for each string type is identified as constants and the byte array is converted to the ASCII code base.
    /// Additional characters that are identified as not printable output have been identified as null for that field type.  This should 
    /// be a safe bet for now, and this method will need to be overloaded if something arises in the future.
    /// 
    /// The Override methods were broken out into a seperate class for the sole reason that they might be universal across all the
    /// different file types and when a generic read operation is detected, the correct method can be called.  Think of it as an
    /// extension of the BinaryReader object.
    /// </summary>
    internal class MyBinReader: BinaryReader
    {
        public MyBinReader(Stream stream) : base(stream) { }
        public MyBinReader(Stream stream, Encoding encoding): base(stream, encoding) { }

        /// <summary>
        /// Reads exactly Length bytes, or fewer at end of stream without throwing. Bytes above 127
        /// decode as '?'.
        /// </summary>
        public string ReadValue(MyString byteStringToRead)
        {
            byte[] nameArray = ReadBytes(byteStringToRead.Length);

            string newString = FromASCIIByteArray(nameArray);
            newString = newString.Replace("\\s", "").Replace("\\0", "");

            return newString;
        }

        /// <summary>
        /// The argument only selects the overload and is ignored. Widths are little-endian: uint
        /// and int take 4 bytes, float 4, short 2 and byte 1.
        /// </summary>
        public uint ReadValue(uint valueToRead)
        {
            return ReadUInt32();
        }

        public float ReadValue(float valueToRead)
        {
            return ReadSingle();
        }

        public int ReadValue(int valueToRead)
        {
            return ReadInt32();
        }

        public byte ReadValue(byte valueToRead)
        {
            return ReadByte();
        }

        public short ReadValue(short valueToRead)
        {
            return ReadInt16();
        }

        public string FromASCIIByteArray(byte[] characters)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

            return encoding.GetString(characters);
        }
    }
}
