/*
 * Two JSON message headers, one describing a file sent over the wire and one for the reply, each
 * converted between bytes and objects with DataContractJsonSerializer. Parse and getBytes mirror
 * each other: getBytes writes the public properties as JSON text, optionally followed by a newline
 * byte, and Parse reads such JSON back from a byte array.
 */
using System.Runtime.Serialization.Json;
using System.IO;
using System.ComponentModel;

namespace Branevan.Models
{
    public class FileTransferHeader
    {
        /// <summary>
        /// Date-time pattern with a 24-hour clock and millisecond precision.
        /// </summary>
        public const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// The serializer uses these property names as the JSON keys, so renaming one changes the
        /// wire format.
        /// </summary>
        public string filename { get; set; }
        public long filesize { get; set; }
        public string created { get; set; }
        public string crc { get; set; }

        [DefaultValue(null)]
        public string password { get; set; }

        public static FileTransferHeader Parse(byte[] bytes)
        {
            var serializer = new DataContractJsonSerializer(typeof(FileTransferHeader));
            var stream = new MemoryStream();
            // Copies the whole array into a fresh stream and rewinds it, because ReadObject reads
            // from the current position.
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            var header = (FileTransferHeader)serializer.ReadObject(stream);
            stream.Close();

            return header;
        }

        public byte[] getBytes(bool AppendEndline)
        {
            var serializer = new DataContractJsonSerializer(typeof(FileTransferHeader));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, this);
            if (AppendEndline == true)
                stream.Write(new byte[1] { 10 }, 0, 1);
            stream.Position = 0;
            // ToArray returns the whole buffer regardless of Position, so the rewind above has no
            // effect on the result.
            var bytes = stream.ToArray();
            stream.Close();
            return bytes;
        }
    }

    public class ResponseHeader
    {
        public string response { get; set; }
        public long offset { get; set; }
        public int error_code { get; set; }
        public string error_desc { get; set; }

        /// <summary>
        /// Follows the same steps as FileTransferHeader.Parse, for replies carrying an offset and
        /// error fields.
        /// </summary>
        public static ResponseHeader Parse(byte[] bytes)
        {
            var serializer = new DataContractJsonSerializer(typeof(ResponseHeader));
            var stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            var resp = (ResponseHeader)serializer.ReadObject(stream);
            stream.Close();

            return resp;
        }

        public byte[] getBytes(bool AppendEndline)
        {
            var serializer = new DataContractJsonSerializer(typeof(ResponseHeader));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, this);
            if (AppendEndline == true)
                stream.Write(new byte[1] { 10 }, 0, 1);
            stream.Position = 0;
            var bytes = stream.ToArray();
            stream.Close();
            return bytes;
        }
    }
}
