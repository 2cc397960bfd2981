/*
 * Builds a Windows Forms panel for one stopwatch: a clickable picture, a name box, a row of start,
 * pause, lap, reset and remove buttons, a stats group with a lap list and average and total
 * labels, and a large current-time label. Controls are placed by hand in OnSizeChanged from a few
 * fixed sizes. Button clicks become the panel's own events and carry no state. The owner answers
 * them and writes results back through Update, AddLap, UpdateStats, IsRunning and Reset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cobra.Lang;

public class StopWatchPanel : Panel
{
    #region Constructors

    public StopWatchPanel()
    {
        Padding = new Padding(5);
        InitControls();
    }

    #endregion Constructors

    #region Fields

    protected string _lastImagePath;
    protected PictureBox _pictBox;
    protected TextBox _txtboxName;
    protected FlowLayoutPanel _panelButtons;
    protected Button _btnStart;
    protected Button _btnStop;
    protected Button _btnLap;
    protected Button _btnReset;
    protected Button _btnClose;
    protected GroupBox _groupStats;
    protected FlowLayoutPanel _panelStats;
    protected ListView _listLaps; 
    protected Label _lblAverage;
    protected Label _lblTotal;
    protected Label _lblCurrent;

    #endregion Fields

    #region Delegates and Events

    public event EventHandler StartWatch = delegate { };
    public event EventHandler StopWatch = delegate { };
    public event EventHandler LapCompleted = delegate { };
    public event EventHandler ResetRequest = delegate { };
    public event EventHandler CloseRequest = delegate { };

    #endregion Delegates and Events

    #region Methods

    /// <summary>
    /// Fixed pixel sizes for OnSizeChanged: the square icon, a button, the row holding the buttons,
    /// and the current-time label's height.
    /// </summary>
    protected int _iconSide = 90;
    protected int _btnSide = 24;
    protected int _btnSidePadded = 30;
    protected int _lblCurrentHeight = 60;

    public virtual void InitControls()
    {
        Padding = new Padding(0);
        Margin = new Padding(0);

        _pictBox = new PictureBox();
        _pictBox.Image = Resources.DefaultIcon;
        _pictBox.SizeMode = PictureBoxSizeMode.Zoom;
        _pictBox.Location = new Point(0, 0);
        _pictBox.Size = new Size(_iconSide, _iconSide);
        _pictBox.Margin = new Padding(5);
        _pictBox.BorderStyle = BorderStyle.Fixed3D;
        _pictBox.Cursor = Cursors.Hand;
        _pictBox.Click += PictClick;
        Controls.Add(_pictBox);

        _txtboxName = new TextBox();
        _txtboxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        Controls.Add(_txtboxName);

        _panelButtons = new FlowLayoutPanel();
        _panelButtons.FlowDirection = FlowDirection.LeftToRight;

        _btnStart = new Button();
        _btnStart.Size = new Size(_btnSide, _btnSide);
        _btnStart.Image = Resources.Play;
        // One ToolTip component holds the tips of all five buttons.
        var tip = new ToolTip();
        tip.SetToolTip(_btnStart, "Start stopwatch");
        _btnStart.Click += StartClick;
        _panelButtons.Controls.Add(_btnStart);

        _btnStop = new Button();
        _btnStop.Size = new Size(_btnSide, _btnSide);
        _btnStop.Image = Resources.Pause;
        tip.SetToolTip(_btnStop, "Pause stopwatch");
        _btnStop.Click += StopClick;
        _panelButtons.Controls.Add(_btnStop);

        _btnLap = new Button();
        _btnLap.Size = new Size(_btnSide, _btnSide);
        _btnLap.Image = Resources.Lap;
        tip.SetToolTip(_btnLap, "New lap");
        _btnLap.Click += LapClick;
        _panelButtons.Controls.Add(_btnLap);

        _btnReset = new Button();
        _btnReset.Size = new Size(_btnSide, _btnSide);
        _btnReset.Image = Resources.Reset;
        tip.SetToolTip(_btnReset, "Reset stopwatch (deletes all laps)");
        _btnReset.Click += ResetClick;
        _panelButtons.Controls.Add(_btnReset);

        _btnClose = new Button();
        _btnClose.Size = new Size(_btnSide, _btnSide);
        _btnClose.Image = Resources.Minus;
        tip.SetToolTip(_btnClose, "Remove this stopwatch");
        _btnClose.Click += CloseClick;
        _panelButtons.Controls.Add(_btnClose);

        Controls.Add(_panelButtons);

        _groupStats = new GroupBox();
        _groupStats.Text = "Stats";

        _panelStats = new FlowLayoutPanel();
        _panelStats.FlowDirection = FlowDirection.TopDown;
        _panelStats.Dock = DockStyle.Fill;

        _listLaps = new ListView();
        _listLaps.View = View.Details;
        var ch = new ColumnHeader();
        ch.Text = "#";
        ch.Width = 30;
        ch.TextAlign = HorizontalAlignment.Right;
        _listLaps.Columns.Add(ch);
        ch = new ColumnHeader();
        ch.Text = "Time";
        ch.Width = 200;
        _listLaps.Columns.Add(ch);
        _panelStats.Controls.Add(_listLaps);

        _lblAverage = new Label();
        _lblAverage.AutoSize = false;
        _lblTotal = new Label();
        _lblTotal.AutoSize = false;

        _panelStats.Controls.Add(_lblAverage);
        _panelStats.Controls.Add(_lblTotal);

        _groupStats.Controls.Add(_panelStats);
        Controls.Add(_groupStats);

        _lblCurrent = new Label();
        _lblCurrent.AutoSize = false;
        _lblCurrent.AutoEllipsis = false;
        _lblCurrent.Font = new Font(_lblCurrent.Font.FontFamily, 15, FontStyle.Bold);
        _lblCurrent.TextAlign = ContentAlignment.MiddleCenter;
        Controls.Add(_lblCurrent);

        // Runs last because Reset writes to the lap list and labels created above.
        Reset();
    }

    protected override void OnSizeChanged([NotNull] EventArgs e)
    {
        // The name box sits right of the icon and stretches over the rest of the width.
        _txtboxName.Location = new Point(_iconSide, 10);
        _txtboxName.Size = new Size(ClientSize.Width - _iconSide, 24);

        _panelButtons.Size = new Size(ClientSize.Width, _btnSidePadded);
        _panelButtons.Location = new Point(0, _iconSide);
        _btnStart.Size = new Size(_btnSide, _btnSide);
        _btnStop.Size = new Size(_btnSide, _btnSide);
        _btnLap.Size = new Size(_btnSide, _btnSide);

        // Stacks vertically: icon 90, button row 30, stats group, then the 60 px time label at the
        // bottom; a 400 px tall client gives the group 400 - 90 - 30 - 60 = 220 px.
        _groupStats.Size = new Size(ClientSize.Width, ClientSize.Height - _iconSide - _btnSidePadded - _lblCurrentHeight);
        _groupStats.Location = new Point(0, _iconSide + _btnSidePadded);
        // Reads _panelStats after the group is resized, as the docked panel takes its size from
        // the group; the list leaves 54 px below it for the two 24 px labels.
        _listLaps.Size = new Size(_panelStats.ClientSize.Width - 6, _panelStats.ClientSize.Height - _btnSidePadded - _btnSide);
        _lblAverage.Size = new Size(_panelStats.ClientSize.Width, _btnSide);
        _lblTotal.Size = new Size(_panelStats.ClientSize.Width, _btnSide);

        _lblCurrent.Size = new Size(ClientSize.Width, _lblCurrentHeight);
        _lblCurrent.Location = new Point(0, ClientSize.Height - _lblCurrentHeight);
    }

    public virtual void Update(TimeSpan time)
    {
        var s = new System.Text.StringBuilder();
        // Uses the Hours component, not TotalHours, so whole days are dropped: 1 day 2 h 5 min
        // 3.25 s shows as 02:05:03.250.
        s.Append(time.Hours.ToString("00"));
        s.Append(":");
        s.Append(time.Minutes.ToString("00"));
        s.Append(":");
        s.Append(time.Seconds.ToString("00"));
        s.Append(".");
        s.Append(time.Milliseconds.ToString("000"));
        _lblCurrent.Text = s.ToString();
    }

    public virtual void AddLap(int count, TimeSpan time)
    {
        var item = new ListViewItem(new string[] { count.ToString(), time.ToString() });
        _listLaps.Items.Add(item);
        // Scrolls so the newest lap stays in view.
        _listLaps.EnsureVisible(_listLaps.Items.Count - 1);
    }

    public virtual void ClearLaps()
    {
        _listLaps.Items.Clear();
    }

    public virtual void UpdateStats(TimeSpan average, TimeSpan total)
    {
        // Label text is the prefix followed by the TimeSpan's string form passed through the
        // CobraImp string helpers.
        _lblAverage.Text = CobraImp.MakeString(new string[] { "Average: ", CobraImp._printStringMaker.MakeString(average.ToString()), "" });
        _lblTotal.Text   = CobraImp.MakeString(new string[] { "Total: ", CobraImp._printStringMaker.MakeString(total.ToString()), "" });
    }

    protected bool _isRunning;
    public virtual bool IsRunning 
    {
        get {
            return _isRunning;
        }  
        // Start is enabled only when stopped, Pause and Lap only when running; Reset and remove
        // stay enabled in both states.
        set {
            _isRunning = value;
            _btnStart.Enabled = !value;
            _btnStop.Enabled = value;
            _btnLap.Enabled = value;
        }
    }

    /// <summary>
    /// Clears only what is shown; the timing state lives with the owner, which calls this from its
    /// own reset.
    /// </summary>
    public virtual void Reset()
    {
        _listLaps.Items.Clear();
        _lblAverage.Text = "Average: ---";
        _lblTotal.Text = "Total: ---";
        Update(TimeSpan.Zero);
    }

    /// <summary>
    /// The panel's Text is the stopwatch name, so setting it fills the name box and reading it
    /// returns whatever the user typed.
    /// </summary>
    public override string Text 
    {
        get {
            return _txtboxName.Text;
        }
        set {
            _txtboxName.Text = value;
        }
    }

    /// <summary>
    /// Null until an image loads; a failed load leaves it unchanged.
    /// </summary>
    public virtual string ImgPath => _lastImagePath;

    public virtual void SetImage([NotNull] string path)
    {
        // Any load failure is swallowed, leaving the previous image and path in place.
        try {
            var img = Image.FromFile(path);
            _pictBox.Image = img;
            _lastImagePath = path;
        }
        catch {}
    }

    /// <summary>
    /// The click handlers re-raise each click as a panel event with the panel as sender and no
    /// other data.
    /// </summary>
    public virtual void StartClick([NotNull] object sender, [NotNull] EventArgs e)
    {
        StartWatch(this, new EventArgs());
    }

    public virtual void StopClick([NotNull] object sender, [NotNull] EventArgs e)
    {
        StopWatch(this, new EventArgs());
    }

    public virtual void LapClick([NotNull] object sender, [NotNull] EventArgs e)
    {
        LapCompleted(this, new EventArgs());
    }

    public virtual void ResetClick([NotNull] object sender, [NotNull] EventArgs e)
    {
        ResetRequest(this, new EventArgs());
    }

    public virtual void PictClick([NotNull] object sender, [NotNull] EventArgs e)
    {
        var dialog = new OpenFileDialog();
        dialog.Title = "Select new picture";
        dialog.CheckFileExists = true;
        dialog.Filter = "Image files|*.jpg;*.jpeg;*.gif;*.bmp;*.png|All files|*.*";
        // The dialog is owned by the top-level window; the image changes only when the user
        // confirms.
        if (dialog.ShowDialog(this.TopLevelControl) == DialogResult.OK) {
            SetImage(dialog.FileName);
        }
    }

    public virtual void CloseClick([NotNull] object sender, [NotNull] EventArgs e)
    {
        // Asks for confirmation, naming the stopwatch; CloseRequest is raised only on Yes.
        if (MessageBox.Show(TopLevelControl, CobraImp.MakeString(new string[] { "Close this stopwatch '", CobraImp._printStringMaker.MakeString(_txtboxName.Text), "'?" }), "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes) {
            CloseRequest(this, new EventArgs());
        }
    }

    #endregion Methods
}
