/*
 * Tests every user-facing stopwatch job by driving a MainForm and its panes directly: the tests
 * call event handlers, use reflection to read private controls, and drive a fake clock. Each pane
 * gets a ClockRequest handler that reports the test's _now field, so the tests set times in
 * milliseconds by assigning _now. The helpers Get, Panes, Shown and Laps read private fields and
 * turn the pane controls into strings the asserts can compare. The assembly attribute makes xUnit
 * run the tests one at a time rather than in parallel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of ../shared/JOBS.md, through MainForm, StopWatchPane and StopWatchPanel as MotoStopWatch.Main joins them.
public class JobsTests
{
    /// <summary>
    /// Milliseconds the fake clock reports. xUnit builds a new class instance for each test, so it
    /// starts at 0 every time.
    /// </summary>
    long _now;

    /// <summary>
    /// Reads a non-public instance field declared on the owner's runtime type. A wrong name makes
    /// GetField return null and the call throw, and a wrong T fails the cast.
    /// </summary>
    static T Get<T>(object owner, string field)
    {
        return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    static IList<StopWatchPane> Panes(MainForm form) => Get<IList<StopWatchPane>>(form, "_panes");

    static string Shown(StopWatchPane pane, string label) => Get<Label>(pane.GraphicalUserInterface, label).Text;

    /// <summary>
    /// Joins the lap-number and time columns of each row, so a first lap of one second reads "1,
    /// 00:00:01".
    /// </summary>
    static string[] Laps(StopWatchPane pane) => Get<ListView>(pane.GraphicalUserInterface, "_listLaps").Items
        .Cast<ListViewItem>().Select(i => i.SubItems[0].Text + ", " + i.SubItems[1].Text).ToArray();

    // The pane's time comes from the clock that this test sets, after MainForm.PaneClockRequest has answered.
    StopWatchPane Clocked(StopWatchPane pane)
    {
        pane.ClockRequest += (sender, e) => e.Timestamp = _now;
        // Returning the pane lets NewForm wrap AddNewPane's result in one call.
        return pane;
    }

    MainForm NewForm(int count)
    {
        // The constructor already creates the first pane, so the loop adds count - 1 more, and
        // each is put on the fake clock.
        var form = new MainForm();
        Clocked(Panes(form)[0]);
        for (var i = 1; i < count; i++) {
            Clocked(form.AddNewPane());
        }
        return form;
    }

    // Answers MainForm's Open dialog with the file and closes the message box that may follow; true when one did.
    static bool ImportThroughTheDialog(MainForm form, string file)
    {
        var warned = false;
        // This is the Windows Forms timer, so Tick runs on the UI thread. The modal dialog's
        // message loop keeps pumping while MenuDataImportClick blocks.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) => {
            // A modal form with an editable combo box is taken as the file dialog. Any other modal
            // form is taken as the message box that follows. The timer keeps ticking, so it
            // handles both in turn.
            var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            var name = dialog?.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            if (name != null) {
                name.Text = file;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            } else if (dialog != null) {
                warned = true;
                dialog.Close();
            }
        };
        timer.Start();
        try {
            form.MenuDataImportClick(form, EventArgs.Empty);
        } finally {
            timer.Dispose();
        }
        return warned;
    }

    [Fact]
    public void StartOpensTheWindowWithStopwatchOneAndRefreshesRunningTimes()
    {
        var form = NewForm(1);
        Assert.Equal("MotoX Stopwatch", form.Text);
        var data = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
        Assert.Equal("Data", data.Text);
        Assert.Equal(new[] { "Export data...", "Import data..." }, data.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
        Assert.Equal(4, Get<FlowLayoutPanel>(form, "_paneExtender").Controls.Count);
        var pane = Assert.Single(Panes(form));
        Assert.Equal("1", pane.ExtractInfo().Name);
        Assert.Equal(200, Get<System.Windows.Forms.Timer>(form, "_timer").Interval);

        // Start reads _now as 0. After the clock moves to 1500, the form's tick shows 1.5 s.
        pane.Start();
        _now = 1500;
        form.TimerTick(form, EventArgs.Empty);
        Assert.Equal("00:00:01.500", Shown(pane, "_lblCurrent"));
    }

    [Fact]
    public void AddWidensTheWindowAndShowsEveryPaneWhole()
    {
        // No clock is attached because this test checks only layout. Each added pane must widen
        // the client area by at least 180 pixels.
        var form = new MainForm();
        var width = form.ClientSize.Width;
        form.ExtenderPlusClick(form, EventArgs.Empty);
        Assert.Equal(new[] { "1", "2" }, Panes(form).Select(p => p.ExtractInfo().Name));
        Assert.True(form.ClientSize.Width >= width + 180);

        var wrapper = Get<FlowLayoutPanel>(form, "_paneWrapper");
        var extender = Get<FlowLayoutPanel>(form, "_paneExtender");
        Assert.True(wrapper.Width >= 2 * 180);
        Assert.True(extender.Left >= wrapper.Left + 2 * 180);
        Assert.True(extender.Right <= form.ClientSize.Width);
    }

    [Fact]
    public void StartAndPauseHoldTheTimeAndSwitchTheButtons()
    {
        var pane = Panes(NewForm(1))[0];
        var gui = pane.GraphicalUserInterface;
        // Starting at 1000 and stopping at 2500 holds 1500 ms. A refresh at 9000 still shows 1.500
        // because the watch is paused.
        _now = 1000;
        gui.StartClick(gui, EventArgs.Empty);
        Assert.False(Get<Button>(gui, "_btnStart").Enabled);
        _now = 2500;
        gui.StopClick(gui, EventArgs.Empty);
        Assert.False(Get<Button>(gui, "_btnStop").Enabled);
        Assert.False(Get<Button>(gui, "_btnLap").Enabled);
        _now = 9000;
        pane.Refresh();
        Assert.Equal("00:00:01.500", Shown(pane, "_lblCurrent"));

        // The restart happens at 9000, so at 10000 the time is 1500 + 1000 = 2500 ms.
        gui.StartClick(gui, EventArgs.Empty);
        _now = 10000;
        Assert.Equal(TimeSpan.FromMilliseconds(2500), pane.ExtractInfo().TimeCurrent);
    }

    [Fact]
    public void LapListsTheLapAndUpdatesAverageAndTotal()
    {
        var pane = Panes(NewForm(1))[0];
        var gui = pane.GraphicalUserInterface;
        pane.Start();
        // Starting at 0 and lapping at 1000 and 4000 gives laps of 1 s and 3 s, an average of 2 s
        // and a total of 4 s. Current drops to zero because a lap restarts it at 4000.
        _now = 1000;
        gui.LapClick(gui, EventArgs.Empty);
        _now = 4000;
        gui.LapClick(gui, EventArgs.Empty);

        Assert.Equal(new[] { "1, 00:00:01", "2, 00:00:03" }, Laps(pane));
        Assert.Equal("Average: 00:00:02", Shown(pane, "_lblAverage"));
        Assert.Equal("Total: 00:00:04", Shown(pane, "_lblTotal"));
        Assert.Equal("00:00:00.000", Shown(pane, "_lblCurrent"));
    }

    [Fact]
    public void ResetDeletesTheLapsAndAnExportAfterItHoldsOnlyTheNewOnes()
    {
        var pane = Panes(NewForm(1))[0];
        var gui = pane.GraphicalUserInterface;
        pane.Start();
        _now = 1000;
        pane.Lap();
        _now = 3000;
        pane.Lap();
        gui.ResetClick(gui, EventArgs.Empty);
        Assert.Empty(Laps(pane));
        Assert.Equal("00:00:00.000", Shown(pane, "_lblCurrent"));
        Assert.True(Get<Button>(gui, "_btnStart").Enabled);

        // The restart happens at 3000, so the lap at 3500 is 0.5 s, and the exported laps hold it
        // in the TimeSpan default format.
        pane.Start();
        _now = 3500;
        pane.Lap();
        var info = pane.ExtractInfo();
        Assert.Equal(new[] { "00:00:00.5000000" }, info.Laps);

        var again = NewForm(1);
        // Importing into a fresh form recomputes the average from the imported laps, shown with
        // seven fraction digits.
        Panes(again)[0].ImportInfo(info);
        Assert.Equal("Average: 00:00:00.5000000", Shown(Panes(again)[0], "_lblAverage"));
    }

    [Fact]
    public void RemoveTakesOnlyThatPaneAway()
    {
        var form = NewForm(3);
        var second = Panes(form)[1];
        // Names are not renumbered, so after the second of three panes goes, "1" and "3" remain.
        second.GuiCloseRequest(second.GraphicalUserInterface, EventArgs.Empty);
        Assert.Equal(new[] { "1", "3" }, Panes(form).Select(p => p.ExtractInfo().Name));
        Assert.DoesNotContain(second.GraphicalUserInterface, Get<FlowLayoutPanel>(form, "_paneWrapper").Controls.Cast<Control>());
    }

    [Fact]
    public void NameBoxRenamesAndANonImageKeepsThePicture()
    {
        var pane = Panes(NewForm(1))[0];
        var gui = pane.GraphicalUserInterface;
        Get<TextBox>(gui, "_txtboxName").Text = "Rider 7";
        Assert.Equal("Rider 7", pane.ExtractInfo().Name);

        // Relative to the working directory. The picture must stay the same object after a file
        // that is not an image, and ImgPath must keep the PNG.
        var image = Path.GetFullPath("resources/play.png");
        gui.SetImage(image);
        var picture = Get<PictureBox>(gui, "_pictBox").Image;
        var text = Path.GetTempFileName();
        File.WriteAllText(text, "no image");
        gui.SetImage(text);
        Assert.Same(picture, Get<PictureBox>(gui, "_pictBox").Image);
        Assert.Equal(image, pane.ExtractInfo().ImgPath);
    }

    [Fact]
    public void AllAtOnceStartsStopsAndResetsEveryStopwatch()
    {
        var form = NewForm(3);
        var panes = Panes(form);
        // All three start at 500. Pane 2 stops at 1500 with 1000 ms. Pane 0 laps 1500 ms at 2000
        // and restarts. Stop-all at 4000 leaves pane 0 at 2000 ms and pane 1 at 3500 ms. Reading
        // at 7000 changes nothing because every pane is stopped.
        _now = 500;
        form.ExtenderPlayAllClick(form, EventArgs.Empty);
        _now = 1500;
        panes[2].Stop();
        _now = 2000;
        panes[0].Lap();
        _now = 4000;
        form.ExtenderStopAllClick(form, EventArgs.Empty);
        _now = 7000;
        Assert.Equal(new[] { 2000.0, 3500, 1000 }, panes.Select(p => p.ExtractInfo().TimeCurrent.TotalMilliseconds));

        form.ExtenderResetAllClick(form, EventArgs.Empty);
        Assert.All(panes, p => Assert.Equal(TimeSpan.Zero, p.ExtractInfo().TimeCurrent));
        Assert.Empty(panes[0].ExtractInfo().Laps);
    }

    [Fact]
    public void DigitKeysStartOrLapTheirStopwatch()
    {
        var form = NewForm(10);
        var panes = Panes(form);
        // OnKeyPress is protected, so it is invoked through reflection. The first '1' press at
        // time 0 starts pane 0 and marks the key handled, and the second press at 1000 laps it.
        var keyPress = typeof(MainForm).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
        var key = new KeyPressEventArgs('1');
        keyPress.Invoke(form, new object[] { key });
        Assert.True(key.Handled);
        _now = 1000;
        keyPress.Invoke(form, new object[] { new KeyPressEventArgs('1') });
        Assert.Equal(new[] { "1, 00:00:01" }, Laps(panes[0]));

        // '0' addresses the tenth pane. After that pane is removed, neither '0' nor 'x' may start
        // any of the other panes.
        form.CommandStopwatch('0');
        Assert.True(panes[9].GraphicalUserInterface.IsRunning);
        form.RemovePane(panes[9]);
        form.CommandStopwatch('0');
        form.CommandStopwatch('x');
        Assert.All(panes.Skip(1), p => Assert.False(p.GraphicalUserInterface.IsRunning));
    }

    [Fact]
    public void ExportWritesEveryStopwatchAsXml()
    {
        var form = NewForm(2);
        var first = Panes(form)[0];
        first.GraphicalUserInterface.SetImage(Path.GetFullPath("resources/lap.png"));
        first.Start();
        _now = 1000;
        first.Lap();
        _now = 1250;

        // The test serializes the same AppInfo the export builds, without going through a save
        // dialog. Lapping at 1000 and reading at 1250 gives one lap, average and total of 1 s, and
        // a current time of 250 ms.
        var appData = new AppInfo();
        foreach (var pane in Panes(form)) {
            appData.Stopwatches.Add(pane.ExtractInfo());
        }
        var file = Path.GetTempFileName();
        using (var sw = new StreamWriter(file)) {
            new XmlSerializer(typeof(AppInfo)).Serialize(sw, appData);
        }

        var doc = new XmlDocument();
        doc.Load(file);
        // Checks the element names the serializer writes: the first stopwatch's fields sit under
        // /AppInfo/Stopwatches/StopWatchInfo.
        var watch = doc.SelectSingleNode("/AppInfo/Stopwatches/StopWatchInfo");
        Assert.Equal("1", watch["Name"].InnerText);
        Assert.EndsWith("lap.png", watch["ImgPath"].InnerText);
        Assert.Equal("00:00:01", watch["Laps"].InnerText);
        Assert.Equal("00:00:01", watch["Average"].InnerText);
        Assert.Equal("00:00:01", watch["Total"].InnerText);
        Assert.Equal("00:00:00.2500000", watch["Current"].InnerText);
        Assert.Equal(2, doc.SelectNodes("//StopWatchInfo").Count);
    }

    [Fact]
    public void ImportReplacesTheStopwatchesAndSkipsALapThatDoesNotParse()
    {
        // The middle lap "soon" is not a TimeSpan. The two readable laps are then listed as
        // numbers 1 and 2.
        const string xml = "<AppInfo><Stopwatches><StopWatchInfo><Name>Kid</Name><ImgPath>resources/plus.png</ImgPath>"
            + "<Laps><string>00:00:02</string><string>soon</string><string>00:00:04</string></Laps>"
            + "<Total>00:00:06</Total><Current>00:00:03.5</Current></StopWatchInfo></Stopwatches></AppInfo>";
        var form = NewForm(2);
        var file = Path.GetTempFileName();
        // XML that is not an AppInfo must bring up a message box and leave both panes in place.
        File.WriteAllText(file, "<notes><note>not a stopwatch</note></notes>");
        Assert.True(ImportThroughTheDialog(form, file));
        Assert.Equal(2, Panes(form).Count);

        File.WriteAllText(file, xml);
        // A valid file brings no message box and replaces both panes with the single imported
        // stopwatch.
        Assert.False(ImportThroughTheDialog(form, file));
        var pane = Assert.Single(Panes(form));
        Assert.Equal("Kid", pane.ExtractInfo().Name);
        Assert.Equal("resources/plus.png", pane.ExtractInfo().ImgPath);
        Assert.Equal(new[] { "1, 00:00:02", "2, 00:00:04" }, Laps(pane));
        Assert.Equal("Total: 00:00:06", Shown(pane, "_lblTotal"));
        Assert.Equal("00:00:03.500", Shown(pane, "_lblCurrent"));
    }
}
