/*
 * Keeps the timing and lap state for one stopwatch and drives a StopWatchPanel that shows it.
 * Panel events reach the Gui handlers, which call Start, Stop, Lap or Reset, and each of these
 * ends with Refresh to push the time and stats back to the panel. The clock is never read
 * directly: each reading raises ClockRequest and uses the Timestamp a subscriber writes, treated
 * as milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cobra.Lang;

public class StopWatchPane
{
    #region Constructors

    /// <summary>
    /// Wires every panel event to its handler and starts stopped, so only the Start button is
    /// enabled.
    /// </summary>
    public StopWatchPane(int progNumber) 
    {
        _gui = new StopWatchPanel();
        _gui.Text = progNumber.ToString();

        _gui.StartWatch += GuiStartWatch;
        _gui.StopWatch += GuiStopWatch;
        _gui.LapCompleted += GuiLapCompleted;
        _gui.ResetRequest += GuiResetRequest;
        _gui.CloseRequest += GuiCloseRequest;

        _gui.IsRunning = false;
    }

    #endregion Constructors

    #region Delegates and Events

    public delegate void ClockEventHandler([NotNull] object sender, [NotNull] ClockEventArgs e); 
    /// <summary>
    /// Both events start with an empty delegate, so raising them with no subscribers is never a
    /// null call.
    /// </summary>
    public event ClockEventHandler ClockRequest = delegate { };
    public event EventHandler CloseRequest = delegate { };

    #endregion Delegates and Events

    #region Fields

    /// <summary>
    /// Milliseconds gathered before the current run segment; Elapsed adds the live span since
    /// _timerStart to it.
    /// </summary>
    public long Accumulator;
    protected int  _cLaps;
    protected StopWatchPanel _gui;
    protected IList<TimeSpan> _laps = new List<TimeSpan>();
    protected bool _running;
    protected TimeSpan _totalSpan;
    protected long _timerStart;

    #endregion Fields

    #region Properties

    /// <summary>
    /// While running, Accumulator 1500, _timerStart 10000 and a timestamp of 12000 give 3500 ms.
    /// </summary>
    private long Elapsed {
        get {
            if (!_running) {
                return Accumulator;
            }
            var e = new ClockEventArgs();
            ClockRequest(this, e);
            return Accumulator + (e.Timestamp - _timerStart);
        }
    }

    #endregion Properties

    #region Methods

    private void SetTimerStart()
    {
        var e = new ClockEventArgs();
        ClockRequest(this, e);
        _timerStart = e.Timestamp;
    }

    private void ZeroTimer()
    {
        Accumulator = 0;
        SetTimerStart();
    }

    public virtual TimeSpan AverageTime {
        get {
            if (_cLaps == 0) {
                return TimeSpan.Zero;
            }
            // Decimal division, then truncation: 1 s (10 000 000 ticks) over 3 laps gives 3 333
            // 333 ticks.
            var ticks = (long)((decimal)_totalSpan.Ticks / _cLaps);
            return TimeSpan.FromTicks(ticks);
        }
    }

    public virtual void Start()
    {
        _running = true;
        // Accumulator is kept, so starting after Stop resumes from the paused time.
        SetTimerStart();
        _gui.IsRunning = true;
        Refresh();
    }

    public virtual void Stop()
    {
        // Elapsed must be read before _running is cleared, or the running segment would be
        // dropped.
        Accumulator = Elapsed;
        _running = false;
        _gui.IsRunning = false;
        Refresh();
    }

    public virtual void Reset()
    {
        _cLaps = 0;
        _laps.Clear();
        _totalSpan = TimeSpan.Zero;
        _running = false;
        ZeroTimer();
        _gui.Reset();
        _gui.IsRunning = false;
        Refresh();
    }

    public virtual void Lap()
    {
        _cLaps++;
        // Each lap is the time since the previous lap or reset, because ZeroTimer below restarts
        // the count.
        var span = TimeSpan.FromMilliseconds(Elapsed);
        _totalSpan = _totalSpan.Add(span);
        _laps.Add(span);
        _gui.AddLap(_cLaps, span);
        ZeroTimer();
        Refresh();
    }

    public virtual void KeyCommand()
    {
        // A single key starts a stopped watch and records a lap on a running one.
        if (_running) {
            Lap();
        } else {
            Start();
        }
    }

    [NotNull] public virtual StopWatchPanel GraphicalUserInterface => _gui;

    public virtual void Refresh()
    {
        _gui.Update(TimeSpan.FromMilliseconds(Elapsed));
        _gui.UpdateStats(AverageTime, _totalSpan);
    }

    [NotNull] public virtual StopWatchInfo ExtractInfo()
    {
        var o = new StopWatchInfo {Name = _gui.Text, ImgPath = _gui.ImgPath};
        o.Laps.Clear();
        foreach (var lap in _laps) {
            // Laps are saved in TimeSpan string form, which ImportInfo parses back with TryParse.
            o.Laps.Add(lap.ToString());
        }
        o.TimeAverage = AverageTime;
        o.TimeTotal = _totalSpan;
        // TimeCurrent includes the live segment when the watch is running.
        o.TimeCurrent = TimeSpan.FromMilliseconds(Elapsed);
        return o;
    }

    public virtual void ImportInfo([NotNull] StopWatchInfo info)
    {
        _cLaps = 0;
        _gui.Text = info.Name;
        if (info.ImgPath != null) {
            _gui.SetImage(info.ImgPath);
        }
        _gui.ClearLaps();
        foreach (var lapStr in info.Laps) {
            // Lap strings that fail to parse are left out of the list and the numbering.
            if (TimeSpan.TryParse(lapStr, out TimeSpan lap)) {
                _cLaps++;
                _laps.Add(lap);
                _gui.AddLap(_cLaps, lap);
            }
        }
        _cLaps = info.Laps.Count;
        _totalSpan = info.TimeTotal;
        // ZeroTimer comes first because it sets Accumulator to 0; the saved current time is then
        // restored as paused time, so 00:01:30 becomes 90000.
        ZeroTimer();
        Accumulator = (long)info.TimeCurrent.TotalMilliseconds;
        Refresh();
    }

    public virtual void GuiStartWatch([NotNull] object sender, [NotNull] EventArgs e)
    {
        Start();
    }

    public virtual void GuiStopWatch([NotNull] object sender, [NotNull] EventArgs e)
    {
        Stop();
    }

    public virtual void GuiLapCompleted([NotNull] object sender, [NotNull] EventArgs e)
    {
        if (_running) {
            Lap();
        }
    }

    public virtual void GuiResetRequest([NotNull] object sender, [NotNull] EventArgs e)
    {
        Reset();
    }

    public virtual void GuiCloseRequest([NotNull] object sender, [NotNull] EventArgs e)
    {
        CloseRequest(this, new EventArgs());
    }

    #endregion Methods
}
