// Part of the stand-in for Utilizr.IPC: the wire format, one JSON line per request and per reply over a named pipe.
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Utilizr.IPC
{
    internal static class IpcWire
    {
        /// <summary>
        /// How long a caller waits for a server that is absent before the call fails.
        /// </summary>
        public const int ConnectTimeoutMs = 2000;

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        public class Request
        {
            public string Method;
            public JToken[] Args;
            /// <summary>
            /// The server keeps the connection open after replying, until either side goes away.
            /// </summary>
            public bool Session;
        }

        public class Reply
        {
            public JToken Result;
            public string Error;
        }

        /// <summary>
        /// Names a method the same way on both sides: its interface and its signature.
        /// </summary>
        public static string Key(MethodInfo method) => method.DeclaringType.FullName + ":" + method;

        /// <summary>
        /// What a method hands back over the wire: null for void and Task, T for Task&lt;T&gt;.
        /// </summary>
        public static Type ResultType(MethodInfo method)
        {
            var type = method.ReturnType;
            if (type == typeof(void) || type == typeof(Task))
                return null;
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) ? type.GetGenericArguments()[0] : type;
        }

        public static JToken ToToken(object value, Type declared)
        {
            var writer = new JTokenWriter();
            Serializer.Serialize(writer, value, declared);
            return writer.Token;
        }

        public static NamedPipeClientStream Connect(string address)
        {
            var pipe = new NamedPipeClientStream(".", address, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                pipe.Connect(ConnectTimeoutMs);
                return pipe;
            }
            catch (Exception ex)
            {
                pipe.Dispose();
                throw new IPCException($"Nothing is serving '{address}'", ex);
            }
        }

        public static StreamReader Reader(Stream pipe) => new StreamReader(pipe, Utf8, false, 4096, true);

        public static StreamWriter Writer(Stream pipe) => new StreamWriter(pipe, Utf8, 4096, true) { AutoFlush = true };

        public static void Write(StreamWriter writer, object value) => writer.WriteLine(JsonConvert.SerializeObject(value));

        public static T Read<T>(StreamReader reader) where T : class
        {
            var line = reader.ReadLine();
            return line == null ? null : JsonConvert.DeserializeObject<T>(line);
        }

        /// <summary>
        /// Sends one call on an open connection and waits for its reply; the server's exception is thrown as an IPCException.
        /// </summary>
        public static object Exchange(StreamReader reader, StreamWriter writer, MethodInfo method, object[] args, bool session = false)
        {
            var parameters = method.GetParameters();
            var tokens = new JToken[args.Length];
            for (int i = 0; i < args.Length; i++)
                tokens[i] = ToToken(args[i], parameters[i].ParameterType);
            Reply reply;
            try
            {
                Write(writer, new Request { Method = Key(method), Args = tokens, Session = session });
                reply = Read<Reply>(reader);
            }
            catch (IOException ex)
            {
                throw new IPCException($"The connection broke during {method.Name}", ex);
            }
            if (reply == null)
                throw new IPCException($"The connection closed during {method.Name}");
            if (reply.Error != null)
                throw new IPCException(reply.Error);
            var type = ResultType(method);
            return type == null || reply.Result == null ? null : reply.Result.ToObject(type, Serializer);
        }

        public static object Call(string address, MethodInfo method, object[] args)
        {
            using (var pipe = Connect(address))
            using (var reader = Reader(pipe))
            using (var writer = Writer(pipe))
                return Exchange(reader, writer, method, args);
        }
    }
}
