using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>
/// State machines the fragments start whose bodies are not in the first commit. Each has the
/// fields its starter sets and finishes at once, doing nothing, until its job is written.
/// </summary>
public partial class ConnectionHandler
{
    /// <summary>The receive loop DisconnectAsync starts beside its other loops; no body either.</summary>
    private Task ProcessIncomingAsync() => Task.CompletedTask;

    /// <summary>CloseAsync's flush; no body either.</summary>
    private Task FlushAsync() => Task.CompletedTask;

    private struct LoadPagesStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct _QzAlAvdgIeO8jVhRVcec5tJAx5v : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private partial struct KeepAliveStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder detailBuilder;
        public ConnectionHandler cache;
        public int detailStep;
        void IAsyncStateMachine.MoveNext() => detailBuilder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => detailBuilder.SetStateMachine(machine);
    }

    private struct CloseStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Owner;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private partial struct FetchPageStateMachine
    {
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct SendTextStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Cache;
        public string Key;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct RefreshEntryStateMachine : IAsyncStateMachine
    {
        public AsyncTaskMethodBuilder Builder;
        public ConnectionHandler Cache;
        public Viewer Request;
        public int ExpirySeconds;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }

    private struct RedemptionDispatchStateMachine : IAsyncStateMachine
    {
        public AsyncVoidMethodBuilder Builder;
        public ConnectionHandler Owner;
        public _ryuvlEscsAxHh22eS5PJh1t9g9F Redemption;
        public int State;
        void IAsyncStateMachine.MoveNext() => Builder.SetResult();
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine machine) => Builder.SetStateMachine(machine);
    }
}

/// <summary>The argument of the unwired redemption handler (HandleRedemptionAsync); nothing reads it.</summary>
public class _ryuvlEscsAxHh22eS5PJh1t9g9F { }

/// <summary>The operation SendMessageAsync hands its state machine; nothing reads it.</summary>
public enum CacheAction { }
