// Stand-in for Utilizr.Queue.FileQueue<T> (the maker's queue that keeps what is past its buffer in a file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Utilizr.Queue
{
    /// <summary>
    /// Items go to memory until BufferCapacity is reached and then, while any are in the file, to a temporary file
    /// (one JSON line each), so the order stays first in, first out.
    /// </summary>
    public class FileQueue<T> : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Queue<T> _buffer = new Queue<T>();
        private readonly string _path = Path.GetTempFileName();
        private StreamWriter _writer;
        private StreamReader _reader;
        private int _inFile;

        public FileQueue(int bufferCapacity)
        {
            BufferCapacity = bufferCapacity;
        }

        public int BufferCapacity { get; }

        public int Count
        {
            get { lock (_lock) return _buffer.Count + _inFile; }
        }

        public bool IsEmpty => Count == 0;

        public void Enqueue(T item)
        {
            lock (_lock)
            {
                if (_inFile == 0 && _buffer.Count < BufferCapacity)
                {
                    _buffer.Enqueue(item);
                }
                else
                {
                    _writer = _writer ?? new StreamWriter(new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                    _writer.WriteLine(JsonConvert.SerializeObject(item));
                    _writer.Flush();
                    _inFile++;
                }
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Waits up to timeoutMs for an item when wait is set; throws TimeoutException when there is none.
        /// </summary>
        public T Dequeue(bool wait, int timeoutMs)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_lock)
            {
                while (_buffer.Count == 0 && _inFile == 0)
                {
                    var left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (!wait || left <= 0 || !Monitor.Wait(_lock, left) && _buffer.Count == 0 && _inFile == 0)
                        throw new TimeoutException("The queue is empty");
                }
                if (_buffer.Count > 0)
                    return _buffer.Dequeue();
                _reader = _reader ?? new StreamReader(new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                _inFile--;
                return JsonConvert.DeserializeObject<T>(_reader.ReadLine());
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _writer?.Dispose();
                _reader?.Dispose();
                File.Delete(_path);
            }
        }
    }
}
