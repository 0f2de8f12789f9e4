using System;
using System.Globalization;
using System.IO;
using System.IO.Hashing;
using System.Net.Sockets;
using System.Threading;
using Branevan.Extensions;
using Branevan.Managers;
using Branevan.Transfer;
using sP2PLib;

namespace Branevan.Models
{
    /// <summary>
    /// Receiving photos from the device over a transaction's socket. Per file the phone sends a
    /// FileTransferHeader and the PC answers a ResponseHeader, each as JSON followed by one LF:
    /// skip (the store folder holds that name with that size), ok with the offset to continue
    /// from (bytes already in the file's .part copy), or abort after ResetTransfer. After the
    /// rest of the bytes the PC answers completed, or error when the CRC-32 does not match. The
    /// transfer ends when the phone closes the connection.
    /// </summary>
    public partial class Device
    {
        #region -- TRANSFER

        private const int BUFFER_SIZE = 65536;
        private const int ERROR_CRC = 1;

        /// <summary>
        /// The running transfer; ResetTransfer marks it so that the next file is aborted.
        /// </summary>
        private TransferData transfer;

        private volatile bool receiving;

        /// <summary>
        /// Receives on a background thread over the socket the connection accepted for this
        /// transaction.
        /// </summary>
        public void StartTransfer(Peer peer, Guid transactionUID)
        {
            transfer = new TransferData { Peer = peer, TransactionUID = transactionUID, Buffer = new byte[BUFFER_SIZE] };
            new Thread(receive) { IsBackground = true }.Start(transfer);
        }

        /// <summary>
        /// The phone asked to stop: its next file is answered with abort and the socket closed.
        /// </summary>
        public void ResetTransfer()
        {
            TransferData running = transfer;
            if (running != null)
                running.CloseSocket = true;
        }

        private void receive(object state)
        {
            TransferData data = (TransferData)state;
            Socket socket = SP2PManager.Instance.AcceptTransaction(data.TransactionUID);
            if (socket == null)
                return;

            int received = 0;
            setReceiving(true);
            ReceivingStarted.RaiseEvent(this, EventArgs.Empty);
            TransferringStateChanged.RaiseEvent(this, new TransferringStateChangedArgs { ClientState = ClientState.RECEIVING });
            try
            {
                using (var stream = new NetworkStream(socket, true))
                {
                    byte[] line;
                    while ((line = readLine(stream)) != null)
                    {
                        if (data.CloseSocket)
                        {
                            reply(stream, new ResponseHeader { response = ResponseMessages.ABORT });
                            break;
                        }

                        if (receiveFile(stream, FileTransferHeader.Parse(line), data))
                            received++;
                    }
                }
            }
            catch (Exception ex)
            {
                // A broken connection ends the transfer; a file's .part copy stays for a resume.
                EventManager.Instance.Error("Receiving photos", ex);
            }

            setReceiving(false);
            ReceivingStopped.RaiseEvent(this, EventArgs.Empty);
            TransferringStateChanged.RaiseEvent(this, new TransferringStateChangedArgs { ClientState = ClientState.ONLINE });
            EventManager.Instance.PhotosReceived(received);
            LastTransferDate = DateTime.Now;
            try
            {
                SaveChanges();
            }
            catch (Exception ex) { EventManager.Instance.Error("Saving device after transfer", ex); }
        }

        private void setReceiving(bool value)
        {
            receiving = value;
            StateChanged.RaiseEvent(this, new StateChangedArgs { DeviceState = State });
        }

        /// <summary>
        /// Answers one file's header and takes its bytes; true when the file was stored.
        /// </summary>
        private bool receiveFile(Stream stream, FileTransferHeader header, TransferData data)
        {
            string folder = UserSettingsManager.Instance.StoreFolder;
            Directory.CreateDirectory(folder);
            string name = Path.GetFileName(header.filename);
            var file = new FileTransferData { FilePath = Path.Combine(folder, name), InTransferPath = Path.Combine(folder, name + ".part") };

            if (File.Exists(file.FilePath) && new FileInfo(file.FilePath).Length == header.filesize)
            {
                reply(stream, new ResponseHeader { response = ResponseMessages.SKIP });
                return false;
            }

            using (file.WriteStream = new FileStream(file.InTransferPath, FileMode.Append))
            {
                file.Received = file.WriteStream.Length;
                reply(stream, new ResponseHeader { response = ResponseMessages.OK, offset = file.Received });
                while (file.Received < header.filesize)
                {
                    int read = stream.Read(data.Buffer, 0, (int)Math.Min(data.Buffer.Length, header.filesize - file.Received));
                    if (read == 0)
                        throw new EndOfStreamException("The connection closed in the middle of " + name);

                    file.WriteStream.Write(data.Buffer, 0, read);
                    file.Received += read;
                    ReceivingProgressChanged.RaiseEvent(this, new ReceivingProgressChangedEventArgs(file.Received, header.filesize));
                }
            }

            if (crc32(file.InTransferPath) != header.crc)
            {
                File.Delete(file.InTransferPath);
                reply(stream, new ResponseHeader { response = ResponseMessages.ERROR, error_code = ERROR_CRC, error_desc = "CRC-32 mismatch" });
                return false;
            }

            string path = FileManager.Instance.FindNextAvaiableFileName(name, folder);
            File.Move(file.InTransferPath, path);
            File.SetCreationTime(path, header.created.ParseExactOrDefault(FileTransferHeader.DATETIME_FORMAT, CultureInfo.InvariantCulture, DateTime.Now));
            reply(stream, new ResponseHeader { response = ResponseMessages.COMPLETED });

            TransferredImages++;
            LatestTransferredManager.Instance.AddPicture(path);
            EventManager.Instance.PhotoReceived();
            return true;
        }

        /// <summary>
        /// The bytes up to the next LF, without it; null when the connection closes first.
        /// </summary>
        private static byte[] readLine(Stream stream)
        {
            var line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b == -1)
                    return null;
                line.WriteByte((byte)b);
            }
            return line.ToArray();
        }

        private static void reply(Stream stream, ResponseHeader response)
        {
            byte[] bytes = response.getBytes(true);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// CRC-32 of the file as 8 lowercase hex digits.
        /// </summary>
        private static string crc32(string path)
        {
            var crc = new Crc32();
            using (var stream = File.OpenRead(path))
                crc.Append(stream);
            return crc.GetCurrentHashAsUInt32().ToString("x8");
        }

        #endregion
    }
}
