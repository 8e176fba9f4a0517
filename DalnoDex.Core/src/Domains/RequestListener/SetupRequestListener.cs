/*
 * Listens on a UDP port for JSON setup requests and passes them to subscribers through two events.
 * Listen binds the port, then reads datagrams in a loop and decodes each one as UTF-8 JSON into a
 * SetupRequest. A discovery request keeps the loop running, an assign request ends it, and any
 * other type is ignored. Close sets a flag and closes the socket so the loop stops at its next
 * check.
 */
using DalnoDex.Core.Models.Setup;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System;
using System.Net.Sockets;
using System.Text;

namespace DalnoDex.Core.Domains.RequestListener
{
    public class SetupRequestListener
    {
        private readonly int _localPort;
        private bool _isClosed;
        private UdpClient _udpClient;

        public SetupRequestListener(int localPort)
        {
            _localPort = localPort;
        }

        /// <summary>
        /// Async void, so callers cannot await it; if binding fails, the error is logged and
        /// listening never starts.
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
            while (true)
            {
                try
                {
                    if (_udpClient == null || _isClosed)
                    {
                        break;
                    }

                    var result = await _udpClient.ReceiveAsync();
                    var setupRequest = CoreJsonConverter.DeserializeObject<SetupRequest>(Encoding.UTF8.GetString(result.Buffer));

                    if (setupRequest.Type == "discovery")
                    {
                        DiscoveryEvent?.Invoke(setupRequest);
                    }
                    else if (setupRequest.Type == "assign")
                    {
                        AssignEvent?.Invoke(setupRequest);
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Decode errors, and the exception from a receive cut off by Close, are
                    // logged; the loop then runs again and exits on the closed flag.
                    Logger.Exception(e);
                }
            }
        }

        public void Close()
        {
            _isClosed = true;
            _udpClient?.Close();
        }
        public event DiscoveryDelegate DiscoveryEvent;

        public event AssignDelegate AssignEvent;

        public delegate void AssignDelegate(SetupRequest setupRequest);
        public delegate void DiscoveryDelegate(SetupRequest setupRequest);
    }
}
