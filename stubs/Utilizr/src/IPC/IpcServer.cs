// Part of the stand-in for Utilizr.IPC: the server side, an object serving a service interface on a named pipe.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UiPath.CoreIpc;
using Utilizr.Logging;

namespace Utilizr.IPC
{
    public class IpcServer
    {
        private const string LogCat = "ipc";

        private readonly object _lock = new object();
        private readonly object _service;
        private readonly Type _callbackType;
        private readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        private readonly List<NamedPipeServerStream> _open = new List<NamedPipeServerStream>();
        private NamedPipeServerStream _waiting;
        private bool _stopped = true;

        /// <summary>
        /// Serves the methods of serviceType (and of the interfaces it extends) on service. A Message argument that
        /// names a callback address gets a proxy of callbackType at that address before the service sees it.
        /// </summary>
        public IpcServer(string address, Type serviceType, object service, Type callbackType = null)
        {
            Address = address;
            _service = service;
            _callbackType = callbackType;
            foreach (var method in serviceType.GetInterfaces().Prepend(serviceType).SelectMany(t => t.GetMethods()))
                _methods[IpcWire.Key(method)] = method;
        }

        public string Address { get; }

        /// <summary>
        /// Takes the pipe name at once, so a name that can't be served fails here, then answers callers in the background.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (!_stopped)
                    return;
                _waiting = NewPipe();
                _stopped = false;
            }
            new Thread(Listen) { IsBackground = true, Name = "ipc " + Address }.Start();
        }

        /// <summary>
        /// Stops answering and closes the connections kept open, so the duplex clients learn that the server went away.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                _waiting?.Dispose();
                _waiting = null;
                _open.ForEach(p => p.Dispose());
                _open.Clear();
            }
        }

        private NamedPipeServerStream NewPipe()
        {
            return new NamedPipeServerStream(Address, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private void Listen()
        {
            while (true)
            {
                NamedPipeServerStream pipe;
                lock (_lock)
                {
                    if (_stopped)
                        return;
                    pipe = _waiting;
                }
                try
                {
                    pipe.WaitForConnection();
                    lock (_lock)
                    {
                        if (_stopped)
                            return;
                        _open.Add(pipe);
                        _waiting = NewPipe();
                    }
                }
                catch (Exception ex)
                {
                    lock (_lock)
                    {
                        if (!_stopped)
                            Log.Exception(LogCat, ex, "Stopped serving {0}", Address);
                    }
                    pipe.Dispose();
                    return;
                }
                new Thread(() => Serve(pipe)) { IsBackground = true }.Start();
            }
        }

        private void Serve(NamedPipeServerStream pipe)
        {
            try
            {
                using (var reader = IpcWire.Reader(pipe))
                using (var writer = IpcWire.Writer(pipe))
                {
                    var request = IpcWire.Read<IpcWire.Request>(reader);
                    if (request == null)
                        return;
                    IpcWire.Reply reply;
                    try
                    {
                        reply = new IpcWire.Reply { Result = Invoke(request) };
                    }
                    catch (Exception ex)
                    {
                        while ((ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
                            ex = ex.InnerException;
                        Log.Exception(LogCat, ex, "{0} failed on {1}", request.Method, Address);
                        reply = new IpcWire.Reply { Error = ex.Message ?? ex.GetType().Name };
                    }
                    IpcWire.Write(writer, reply);
                    // A session lasts until the client or this server goes away.
                    while (request.Session && reader.ReadLine() != null) { }
                }
            }
            catch (Exception) { /* the other side went away */ }
            finally
            {
                lock (_lock)
                    _open.Remove(pipe);
                pipe.Dispose();
            }
        }

        private Newtonsoft.Json.Linq.JToken Invoke(IpcWire.Request request)
        {
            if (!_methods.TryGetValue(request.Method, out var method))
                throw new IPCException($"{Address} has no method {request.Method}");
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = request.Args[i].ToObject(parameters[i].ParameterType, IpcWire.Serializer);
                if (args[i] is Message message && message.CallbackAddress != null && _callbackType != null)
                    message.Client = IpcProxy.Create(_callbackType, message.CallbackAddress);
            }
            var result = method.Invoke(_service, args);
            var resultType = IpcWire.ResultType(method);
            if (result is Task task)
            {
                task.Wait();
                result = resultType == null ? null : task.GetType().GetProperty(nameof(Task<object>.Result)).GetValue(task);
            }
            return IpcWire.ToToken(result, resultType ?? typeof(object));
        }
    }
}
