/*
 * Listens on a UDP port for JSON requests that ask for an upload or a delete, and raises the
 * matching event for each. Listen binds the port, creates the cancellation source that Close uses,
 * and keeps receiving until Close sets the closed flag. Neither request type ends the loop, and
 * any other type is ignored.
 */
using DalnoDex.Core.Models.Setup;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DalnoDex.Core.Domains.RequestListener
{
    public class UploadOrDeleteRequestListener
    {
        private readonly int _localPort;
        private bool _isClosed;
        private UdpClient _udpClient;
        /// <summary>
        /// Created in Listen, so a Close before Listen finds it null and skips the cancel.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public UploadOrDeleteRequestListener(int localPort)
        {
            _localPort = localPort;
        }

        /// <summary>
        /// Async void: errors inside the loop are logged and the loop keeps going, while a socket error
        /// from the constructor is logged and the listener does not start.
        /// </summary>
        public async void Listen()
        {
            try
            {
                _udpClient = new UdpClient(_localPort);
            }
            catch (SocketException e)
            {
                Logger.Exception(e);
                return;
            }
            _cancellationTokenSource = new CancellationTokenSource();

            while (true)
            {
                try
                {
                    if (_udpClient == null || _isClosed)
                    {
                        break;
                    }

                    // WithCancellation ties the pending receive to the token that Close cancels.
                    var result = await _udpClient.ReceiveAsync().WithCancellation(_cancellationTokenSource.Token);
                    var setupRequest = CoreJsonConverter.DeserializeObject<SetupRequest>(Encoding.UTF8.GetString(result.Buffer));

                    switch(setupRequest.Type)
                    {
                        case "upload":
                            UploadEvent?.Invoke(setupRequest);
                            break;
                        case "delete":
                            DeleteEvent?.Invoke(setupRequest);
                            break;
                    }
                }
                catch (OperationCanceledException)
                {
                    // A cancelled receive is logged as info rather than as an error, and the loop
                    // then meets the closed flag and ends.
                    Logger.Info("UDP Cancel");
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
            }
        }
        
        public void Close()
        {
            // Cancelling the token ends the awaited receive through the OperationCanceledException
            // branch, and the flag then stops the loop.
            _cancellationTokenSource?.Cancel();
            _isClosed = true;
            _udpClient?.Close();
        }

        public event UploadDelegate UploadEvent;

        public event DeleteDelegate DeleteEvent;

        public delegate void UploadDelegate(SetupRequest setupRequest);
        public delegate void DeleteDelegate(SetupRequest setupRequest);
    }
}
