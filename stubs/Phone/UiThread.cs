// Stand-in for the phone's MAUI platform: the UI thread, its SynchronizationContext (so awaits in
// the pages' handlers come back to it) and the Dispatcher whose timers tick on it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Phone;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider, IDisposable
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private int _busy;
    private int _runningTimers;

    public UiThread()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    /// <summary>True while work is queued or running on the UI thread, or an app timer is due.</summary>
    public bool IsBusy => Volatile.Read(ref _busy) > 0 || Volatile.Read(ref _runningTimers) > 0;

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[lỗi] {ex}");
            }
            finally
            {
                Interlocked.Decrement(ref _busy);
            }
        }
    }

    public void Enqueue(Action action)
    {
        lock (_queue)
        {
            // Once the phone is switched off, late timer ticks and continuations are dropped.
            if (_queue.IsAddingCompleted)
                return;
            Interlocked.Increment(ref _busy);
            _queue.Add(action);
        }
    }

    public void Dispose()
    {
        lock (_queue)
            _queue.CompleteAdding();
    }

    /// <summary>Runs a function on the UI thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (Thread.CurrentThread == _thread)
            return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Enqueue(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    /// <summary>
    /// Unlike the base SynchronizationContext, which hands posted work to the thread pool, this
    /// queues it onto the UI thread.
    /// </summary>
    public override void Post(SendOrPostCallback d, object? state) => Enqueue(() => d(state));

    /// <summary>
    /// The base Send runs the callback on the calling thread; this runs it on the UI thread and
    /// blocks until it finishes.
    /// </summary>
    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;

    // IDispatcher
    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public bool Dispatch(Action action)
    {
        Enqueue(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Enqueue(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    // IDispatcherProvider
    public IDispatcher GetForCurrentThread() => this;

    private sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            if (_timer is not null)
                return;
            Interlocked.Increment(ref ui._runningTimers);
            _timer = new Timer(_ => ui.Enqueue(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            if (_timer is null)
                return;
            _timer.Dispose();
            _timer = null;
            Interlocked.Decrement(ref ui._runningTimers);
        }

        private void OnTick()
        {
            if (_timer is null)
                return;
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
