using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Engine.Win.ipc;
using UiPath.CoreIpc;
using Utilizr.IPC;
using Xunit;

namespace Security.Tests.EngineWin
{
    // A test-only service, hosted and called as the program hosts and calls its own.
    public interface ITestService : IDuplexService
    {
        int Add(int a, int b);
        Task<string[]> Split(string text);
        Task Tell(string text);
        void Fail(string why);
    }

    public interface ITestCallbacks : ICallbackContext
    {
        void Told(string text);
    }

    public class TestService : ITestService
    {
        private ITestCallbacks _client;
        public Task Ping() => Task.CompletedTask;
        public Task RegisterForCallbacks(Message message) => Task.FromResult(_client = message.GetCallback<ITestCallbacks>());
        public int Add(int a, int b) => a + b;
        public async Task<string[]> Split(string text) => text.Split(' ');
        public async Task Tell(string text) => _client.Told(text);
        public void Fail(string why) => throw new InvalidOperationException(why);
    }

    public class TestCallbacks : ITestCallbacks
    {
        public readonly BlockingCollection<string> Heard = new BlockingCollection<string>();
        public event EventHandler Disconnected;
        public void Told(string text) => Heard.Add(text);
        public async Task RaiseDisconnectEvent() => Disconnected?.Invoke(this, EventArgs.Empty);
    }

    public class IpcTransportTests
    {
        private static T Call<T>(Func<ITestService, T> call)
        {
            T result = default;
            IpcClients.EndInvoke(IpcClients.Invoke<ITestService>(s => result = call(s)));
            return result;
        }

        private static TestCallbacks Serve(string address)
        {
            SingletonServiceHelper<TestService, ITestService, ITestCallbacks>.StartServer(address);
            var callbacks = new TestCallbacks();
            IpcClients.Register<ITestService, ITestCallbacks>(address, callbacks);
            return callbacks;
        }

        [Fact]
        public void Calls_ReturnResults_CallBackTheClient_AndRethrowTheServersException()
        {
            var callbacks = Serve("security-tests-ipc-" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.Equal(5, Call(s => s.Add(2, 3)));
                Assert.Equal(new[] { "a", "b" }, Call(s => s.Split("a b").Result));
                Call(s => { s.Tell("hello").Wait(); return 0; });
                Assert.True(callbacks.Heard.TryTake(out var heard, 5000));
                Assert.Equal("hello", heard);
                var ex = Assert.Throws<IPCException>(() => Call(s => { s.Fail("no disk"); return 0; }));
                Assert.Equal("no disk", ex.Message);
            }
            finally { SingletonServiceHelper<TestService, ITestService, ITestCallbacks>.StopServer(); }
        }

        [Fact]
        public void StoppingTheServer_DisconnectsTheClient_AndLaterCallsFailCleanly()
        {
            var callbacks = Serve("security-tests-ipc-" + Guid.NewGuid().ToString("N"));
            var disconnected = new ManualResetEventSlim();
            callbacks.Disconnected += (s, e) => disconnected.Set();
            Assert.Equal(1, Call(s => s.Add(0, 1)));

            SingletonServiceHelper<TestService, ITestService, ITestCallbacks>.StopServer();

            Assert.True(disconnected.Wait(5000));
            var watch = Stopwatch.StartNew();
            Assert.Throws<IPCException>(() => Call(s => s.Add(1, 1)));
            var ex = Assert.Throws<AggregateException>(() => Call(s => s.Split("a").Result));
            Assert.IsType<IPCException>(ex.InnerException);
            Assert.True(watch.ElapsedMilliseconds < 10000);
        }
    }
}
