/*
 * Wraps a NetworkStream in a growing in-memory cache, so data already read can be read again after
 * seeking back; HttpsServer relies on this to peek at a connection's first bytes and rewind. A
 * background task started in the constructor copies each chunk from the socket to the end of the
 * cache. Read blocks on an event until unread cached data exists or the socket has ended. Write
 * and Flush bypass the cache and go straight to the network stream. After Dispose drops the cache,
 * the read, seek, position and length members throw InvalidOperationException.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;

namespace Fenvevo.Device.Controllers.FirmwareController.HttpsServer
{
    public class NetworkCacheStream : Stream
    {
        private const int BufferSize = 4096;

        private NetworkStream _baseStream = null;
        /// <summary>
        /// Holds every byte received so far; its Position is the reader's position, while the task
        /// always appends at the end.
        /// </summary>
        private MemoryStream _stream = null;
        /// <summary>
        /// Guards the cache, since the task appends while Read reads and moves the position.
        /// </summary>
        private object _streamLock = null;
        /// <summary>
        /// Signalled while Read can proceed without waiting, that is, when unread cached data
        /// exists or the socket has ended.
        /// </summary>
        private AutoResetEvent _blockReadEvent = null;
        private Task _readTask = null;
        /// <summary>
        /// Set by the task when the socket returns 0 or throws; Read turns a stored error into
        /// IOException once the cache is drained.
        /// </summary>
        private bool _baseStreamEnded = false;
        private Exception _baseStreamError = null;
        public override bool CanRead
        {
            get
            {
                if (_stream == null)
                {
                    throw new InvalidOperationException();
                }
                return _stream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                if (_stream == null)
                {
                    throw new InvalidOperationException();
                }
                return _stream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                // Write goes straight to the socket, so writability comes from the network stream
                // even after the cache is disposed.
                return _baseStream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                if (_stream == null)
                {
                    throw new InvalidOperationException();
                }
                return _stream.Length;
            }
        }

        public override long Position
        {
            get
            {
                if (_stream == null)
                {
                    throw new InvalidOperationException();
                }
                return _stream.Position;
            }
            set
            {
                if (_stream == null)
                {
                    throw new InvalidOperationException();
                }
                _stream.Position = value;
            }
        }
        public NetworkCacheStream(NetworkStream baseStream)
        {
            _baseStream = baseStream;
            _stream = new MemoryStream();

            _streamLock = new object();
            _blockReadEvent = new AutoResetEvent(false);
            _readTask = Task.Run(() =>
            {
                // The loop ends when the socket closes, a read fails, or Dispose has cleared the
                // cache.
                while (_stream != null)
                {
                    try
                    {
                        // Read waits for data; 0 means that the peer has closed the connection.
                        var buffer = new byte[BufferSize];
                        var count = _baseStream.Read(buffer, 0, buffer.Length);
                        if (count > 0 && _stream != null)
                        {
                            // Reset before appending and set after, so a waiting Read is released
                            // only once the data is in the cache.
                            _blockReadEvent.Reset();

                            lock (_streamLock)
                            {
                                // The reader's position is saved and restored so appending does
                                // not move it; with the reader at 5 and 10 bytes cached, 4 new
                                // bytes land at 10 to 13 and Position stays 5.
                                var position = _stream.Position;
                                _stream.Position = _stream.Length;
                                _stream.Write(buffer, 0, count);
                                _stream.Position = position;
                            }

                            _blockReadEvent.Set();
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        _baseStreamError = ex;
                        break;
                    }
                }
                // A waiting Read wakes up, takes what is cached and then gets the end or the error.
                lock (_streamLock)
                {
                    _baseStreamEnded = true;
                    _blockReadEvent.Set();
                }
            });
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (_stream == null)
            {
                throw new InvalidOperationException();
            }
            return _stream.Seek(offset, origin);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_stream == null)
            {
                throw new InvalidOperationException();
            }

            int result = 0;

            // AutoResetEvent releases one waiter and clears itself, so the block below must set it
            // again whenever more can be read.
            _blockReadEvent.WaitOne();

            lock (_streamLock)
            {
                result = _stream.Read(buffer, offset, count);
                // For example, with 100 bytes cached and count 4096, Read returns 100 and the
                // position reaches the end; while the socket is open, the event is reset so the
                // next Read waits for more.
                if (_stream.Position >= _stream.Length && !_baseStreamEnded)
                {
                    _blockReadEvent.Reset();
                }
                else
                {
                    _blockReadEvent.Set();
                }
            }
            // Once the cache is drained after a socket failure, the failure surfaces as
            // IOException; a clean end just returns 0.
            if (result == 0 && _baseStreamError != null)
            {
                throw new IOException(_baseStreamError.Message, _baseStreamError);
            }
            return result;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _baseStream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _baseStream.Flush();
        }

        /// <summary>
        /// Only the cache is released and the network stream is left to its owner; the task stops
        /// after its current socket read returns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }

            base.Dispose(disposing);
        }
    }
}
