/*
 * Plain holder classes for transfer state: per-transaction data with its peer, serializer and
 * buffer; per-file paths, progress and streams; and the encryption choice with its AES stream.
 * They contain no logic, so callers set and read every property.
 */
using System;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Net.Sockets;
using sP2PLib;
using System.Security.Cryptography;
using Path = System.IO.Path;
using sP2PLib.Security;

namespace Branevan.Models
{
    public class TransferData
    {
        public sP2PLib.Peer Peer { get; set; }

        public Guid TransactionUID { get; set; }
        public TransferSettings Settings { get; set; }

        public DataContractJsonSerializer Serializer { get; set; }

        public byte[] Buffer { get; set; }

        /// <summary>
        /// Only a flag. Acting on it is left to whatever code reads this object.
        /// </summary>
        public bool CloseSocket { get; set; }
    }

    public class FileTransferData
    {
        public string FilePath
        {
            get;
            set;
        }

        public string InTransferPath
        {
            get;
            set;
        }

        public long Received
        {
            get;
            set;
        }

        public FileStream WriteStream
        {
            get;
            set;
        }

        public FileStream ReadStream
        {
            get;
            set;
        }
    }

    public class TransferSettings
    {
        /// <summary>
        /// The flag and the AES stream are independent properties, and nothing here keeps them
        /// consistent.
        /// </summary>
        public bool UseEncryption { get; set; }

        public AESNetworkStream AESStream { get; set; }
    }
}
