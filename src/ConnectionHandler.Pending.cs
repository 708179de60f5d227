using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>
/// State machines whose bodies are not written. Each has the fields its starter sets and finishes
/// at once, doing nothing.
/// </summary>
public partial class ConnectionHandler
{
    /// <summary>The receive loop RunLoopsAsync starts beside its other loops; no body either.</summary>
    private Task ProcessIncomingAsync() => Task.CompletedTask;

    /// <summary>CloseAsync's flush; no body either.</summary>
    private Task FlushAsync() => Task.CompletedTask;

    private struct ReceiveLoopStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct SendLoopStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private partial struct KeepAliveStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct CloseStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private partial struct SendMessageStateMachine
    {
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct SendTextStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public string Text;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct RefreshEntryStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public Viewer Viewer;
        public int ExpirySeconds;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct RedemptionDispatchStateMachine : IAsyncStateMachine
    {
        public AsyncVoidMethodBuilder Builder;
        public ConnectionHandler Owner;
        public RedemptionEventArgs Redemption;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }
}

/// <summary>The argument of the unwired redemption handler (HandleRedemptionAsync); nothing reads it.</summary>
public class RedemptionEventArgs { }

/// <summary>The operation SendMessageAsync hands its state machine; nothing reads it.</summary>
public enum CacheAction { }
