// Part of the stand-in for Utilizr.IPC: the client side, a proxy of a service interface whose calls go over the pipe.
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;

namespace Utilizr.IPC
{
    internal class IpcProxy : RealProxy
    {
        private static readonly MethodInfo TaskOf = typeof(IpcProxy).GetMethod(nameof(ToTask), BindingFlags.NonPublic | BindingFlags.Static);

        private readonly string _address;
        private readonly System.Action _beforeCall;

        private IpcProxy(Type type, string address, System.Action beforeCall) : base(type)
        {
            _address = address;
            _beforeCall = beforeCall;
        }

        /// <summary>
        /// Each call connects to the address, sends the method and its arguments and waits for the reply. A method
        /// that returns Task or Task&lt;T&gt; gets a task that is already complete, or faulted with the failure.
        /// </summary>
        public static object Create(Type type, string address, System.Action beforeCall = null)
        {
            return new IpcProxy(type, address, beforeCall).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            if (method.DeclaringType == typeof(object))
                return new ReturnMessage(method.Invoke(this, call.Args), null, 0, call.LogicalCallContext, call);

            object result = null;
            Exception error = null;
            try
            {
                if (method.IsSpecialName && (method.Name.StartsWith("add_") || method.Name.StartsWith("remove_")))
                    throw new NotSupportedException($"{method.Name} can't be called across processes");
                _beforeCall?.Invoke();
                result = IpcWire.Call(_address, method, call.Args);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (method.ReturnType == typeof(Task))
                return new ReturnMessage(error == null ? Task.CompletedTask : Task.FromException(error), null, 0, call.LogicalCallContext, call);
            if (typeof(Task).IsAssignableFrom(method.ReturnType))
            {
                var task = TaskOf.MakeGenericMethod(IpcWire.ResultType(method)).Invoke(null, new[] { result, error });
                return new ReturnMessage(task, null, 0, call.LogicalCallContext, call);
            }
            return error != null ? new ReturnMessage(error, call) : new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        private static Task<T> ToTask<T>(object result, Exception error)
        {
            return error != null ? Task.FromException<T>(error) : Task.FromResult((T)result);
        }
    }
}
