/*
 * Builds the main window: a menu bar, a flowing area of stopwatch panes, and a narrow column of
 * buttons on the right that add a pane or start, stop and reset every pane. AddNewPane creates
 * each pane, keeps it in _panes in creation order and hooks its ClockRequest and CloseRequest
 * events; that order decides which digit key reaches which pane. A 200 ms UI timer redraws all
 * panes, while one shared Stopwatch supplies every pane's timestamps, so all panes read the same
 * clock. The Data menu saves the panes' StopWatchInfo records as an AppInfo XML file and rebuilds
 * the panes from such a file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Cobra.Lang;

public class MainForm : Form{
  
  protected MenuStrip _menuMain;
  protected FlowLayoutPanel _paneWrapper;
  protected FlowLayoutPanel _paneExtender;
  protected Button _paneExtenderAdd;
  protected Button _paneExtenderPlayAll;
  protected Button _paneExtenderStopAll;
  protected Button _paneExtenderResetAll;
  protected System.Windows.Forms.Timer _timer;
  protected Stopwatch _hpTimer;
  /// <summary>
  /// Sizes in pixels; _paneButton is the side of each square button in the right-hand column.
  /// </summary>
  protected int _paneWidth = 180;
  protected int _paneHeight = 430;
  protected int _paneExtenderWidth = 42;
  protected int _paneButton = 30;
  
  /// <summary>
  /// Number handed to the next pane's constructor; it only grows, so numbers are not reused after
  /// RemovePane or ClearPanes.
  /// </summary>
  protected int _cPane = 1;
  
  protected IList<StopWatchPane> _panes = new List<StopWatchPane>();

  public MainForm(){
    SuspendLayout();
    InitResources();
    
    // The menu must exist before the two size lines below and before InitControls, because all of
    // them read _menuMain's height.
    InitMenu();
    
    // The window starts only as wide as the button column; AddNewPane, through UpdateFormSize,
    // widens it for the first pane.
    MinimumSize = new Size(_paneExtenderWidth, _paneHeight + _menuMain.Size.Height);
    ClientSize = new Size(_paneExtenderWidth, _paneHeight + _menuMain.Size.Height);
    Text = "MotoX Stopwatch";
    
    InitControls();
    ResumeLayout(true);
    
    // This timer only triggers redraws; elapsed times come from _hpTimer, so a late tick does not
    // change a measured time.
    _timer = new System.Windows.Forms.Timer();
    _timer.Interval = 200;
    _timer.Tick += TimerTick;
    _timer.Start();
        
    // Created stopped; PaneClockRequest starts it on the first request, so every timestamp counts
    // from that moment.
    _hpTimer = new Stopwatch();
    
    // Lets the form's OnKeyPress see digit keys before the focused child control does.
    KeyPreview = true;
  }
  
  public virtual void InitResources(){
    try{
      // The path is relative to the working directory; if loading fails, the form keeps its
      // default icon.
      Icon = new Icon("resources/MotoStopWatch.ico");
    } catch {
      //ignore
    }
  }
  
  public virtual void InitControls(){
    var toolTip = new ToolTip();
    
    // Fills the width left of the button column and, being anchored on all four sides, grows with
    // the window.
    _paneWrapper = new FlowLayoutPanel{
      FlowDirection = FlowDirection.LeftToRight,
      Margin = new Padding(0),
      Padding = new Padding(0),
      Size = new Size(ClientSize.Width - _paneExtenderWidth, _paneHeight),      
      Location = new Point(0, _menuMain.Size.Height),
      Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
    };
    
    Controls.Add(_paneWrapper);
    
    // Padding of (42 - 30) / 2 = 6 pixels on each side centres the 30-pixel buttons; the top-right
    // anchor keeps the column at the right edge.
    _paneExtender = new FlowLayoutPanel{
      FlowDirection = FlowDirection.TopDown,
      Margin = new Padding(0),
      Padding = new Padding((_paneExtenderWidth - _paneButton) / 2),
      Size = new Size(_paneExtenderWidth, _paneHeight),      
      Location = new Point(ClientSize.Width - _paneExtenderWidth, _menuMain.Size.Height),
      Anchor = AnchorStyles.Top | AnchorStyles.Right
    };
    
    _paneExtenderAdd = new Button();
    _paneExtenderAdd.Image = Resources.Plus;
    _paneExtenderAdd.Size = new Size(_paneButton,_paneButton);
    toolTip.SetToolTip(_paneExtenderAdd, "Add new stopwatch");
    _paneExtenderAdd.Click += ExtenderPlusClick;
    _paneExtender.Controls.Add(_paneExtenderAdd);    
    
    _paneExtenderPlayAll = new Button();
    _paneExtenderPlayAll.Image = Resources.PlayAll;
    _paneExtenderPlayAll.Size = new Size(_paneButton,_paneButton);
    toolTip.SetToolTip(_paneExtenderPlayAll, "Synchronized start");
    _paneExtenderPlayAll.Click += ExtenderPlayAllClick;
    _paneExtender.Controls.Add(_paneExtenderPlayAll);   
    
    _paneExtenderStopAll = new Button();
    _paneExtenderStopAll.Image = Resources.Stop;
    _paneExtenderStopAll.Size = new Size(_paneButton,_paneButton);
    toolTip.SetToolTip(_paneExtenderStopAll, "Stop all stopwatches");
    _paneExtenderStopAll.Click += ExtenderStopAllClick;
    _paneExtender.Controls.Add(_paneExtenderStopAll);
    
    _paneExtenderResetAll = new Button();
    _paneExtenderResetAll.Image = Resources.Reset;
    _paneExtenderResetAll.Size = new Size(_paneButton,_paneButton);
    toolTip.SetToolTip(_paneExtenderResetAll, "Reset all stopwatches");
    _paneExtenderResetAll.Click += ExtenderResetAllClick;
    _paneExtender.Controls.Add(_paneExtenderResetAll);    
    
    Controls.Add(_paneExtender);
    
    // The form always opens with one pane.
    AddNewPane();
  }
  
  public virtual void InitMenu(){
    _menuMain = new MenuStrip();
    
    var fileMenu = new ToolStripMenuItem{ Text = "Data" };
    
    var dataExport = new ToolStripMenuItem{ Text = "Export data..." };
    dataExport.Click += MenuDataExportClick;
    var dataImport = new ToolStripMenuItem{ Text = "Import data..." };
    dataImport.Click += MenuDataImportClick;
    
    fileMenu.DropDownItems.AddRange(new ToolStripItem[]{
      dataExport,
      dataImport
    });
    
    _menuMain.Items.Add(fileMenu);
    
    MainMenuStrip = _menuMain;
    _menuMain.Dock = DockStyle.Top;
    Controls.Add(_menuMain);
  }
  
  public virtual StopWatchPane AddNewPane(){
    var pane = new StopWatchPane(_cPane);
    _cPane += 1;
    
    _panes.Add(pane);
    
    pane.ClockRequest += PaneClockRequest;
    pane.CloseRequest += PaneCloseRequest;
    
    var wrapper = pane.GraphicalUserInterface;
    wrapper.Size = new Size(_paneWidth, _paneHeight);
    _paneWrapper.Controls.Add(wrapper);
    
    
    UpdateFormSize();
    
    // Only the first ten panes in _panes are reachable by keys 1-9 and 0 (see CommandStopwatch),
    // so adding the eleventh or a later one shows this notice.
    if(_panes.Count > 10){
        MessageBox.Show("Sorry, the stopwatch you added cannot be referenced by keyboard shortcut...");
    }
    
    return pane;
  }
  
  public virtual void RemovePane(StopWatchPane pane){
      _panes.Remove(pane);
      _paneWrapper.Controls.Remove(pane.GraphicalUserInterface);
      UpdateFormSize();
  }
  
  /// <summary>
  /// Does not reset _cPane, so panes created afterwards continue the numbering.
  /// </summary>
  public virtual void ClearPanes(){
      _panes.Clear();
      _paneWrapper.Controls.Clear();
      UpdateFormSize();    
  }
  
  ///<summary>
  ///Resets FormSize depending on (new) amount of panes
  ///</summary>
  protected virtual void UpdateFormSize(){
    // Example: with a 1920-pixel working area, width = 1920 - 84 = 1836 and floor(1836 / 180) = 10
    // columns fit; 3 panes give mCol 3 and mRow 1, while 12 panes give mCol 10 and mRow ceil(1.2)
    // = 2.
    var count = _panes.Count;
    var screen = Screen.FromControl(this);
    var width = screen.WorkingArea.Width - _paneExtenderWidth * 2;
    var mCol = Math.Min(Math.Floor((decimal)width / _paneWidth), count);
    decimal mRow = 0;
    
    // With no panes mCol is 0, so this branch keeps count / mCol from dividing by zero.
    if(count > 0){
        mRow = Math.Ceiling(count / mCol);
    } else {
        mRow = 0;
    }
    
    // Math.Max against the current size means the window only grows; removing panes never shrinks
    // it.
    var newWidth = Math.Max(ClientSize.Width, (int)(_paneExtenderWidth + _paneWidth * mCol));
    var newHeight = Math.Max(ClientSize.Height, (int)(_paneHeight * mRow) + _menuMain.Size.Height);
    
    ClientSize = new Size(newWidth, newHeight);
  }
  
  /// <summary>
  /// Keys '1' to '9' select indexes 0 to 8 and '0' selects index 9; a digit with no matching pane
  /// is ignored.
  /// </summary>
  public virtual void CommandStopwatch(char code){
      var index = 0;
      if(Int32.TryParse("" + code, out index)){
          if(index == 0){
              index = 10;
          }
          
          index -= 1;
          
          if(index >= 0 && index < _panes.Count){
              _panes[index].KeyCommand();
          }
      }
  }  
  
  protected override void OnKeyPress(KeyPressEventArgs e){
      if(Char.IsDigit(e.KeyChar)){
          // Marked handled so the focused control does not also receive the digit.
          e.Handled = true;
          CommandStopwatch(e.KeyChar);
      }
      
      base.OnKeyPress(e);
  }
  
  public virtual void ExtenderPlusClick(Object sender, EventArgs e){
    AddNewPane();
  }
  
  /// <summary>
  /// Starts each pane one after another in list order.
  /// </summary>
  public virtual void ExtenderPlayAllClick(Object sender, EventArgs e){
    foreach(var pane in _panes){
      pane.Start();
    }
  }
  
  public virtual void ExtenderStopAllClick(Object sender, EventArgs e){
    foreach(var pane in _panes){
      pane.Stop();
    }  
  }
  
  public virtual void ExtenderResetAllClick(Object sender, EventArgs e){
    foreach(var pane in _panes){
      pane.Reset();
    }  
  }
  
  public virtual void TimerTick(Object sender, EventArgs e){
    foreach(var pane in _panes){
        pane.Refresh();
    }
  }

  public virtual void MenuDataExportClick(Object sender, EventArgs e){
      var dialog = new SaveFileDialog();
      dialog.AddExtension = true;
      dialog.CheckPathExists = true;
      dialog.Filter = "XML Files|*.xml|All files|*.*";
      
      if(dialog.ShowDialog(this) != DialogResult.OK){
          return;
      }
      
      try{
          var appData = new AppInfo();
          foreach(var pane in _panes){
              // Panes are stored in _panes order, so an import recreates them in the same order
              // and on the same digit keys.
              appData.Stopwatches.Add(pane.ExtractInfo());
          }
          
          var serializer = new XmlSerializer(typeof(AppInfo));
          var sw = new StreamWriter(dialog.FileName);
          serializer.Serialize(sw, appData);
          sw.Dispose();
          
      } catch(Exception err){
          MessageBox.Show("Error exporting info:\n" + err.Message);
      }
  }
  
  public virtual void MenuDataImportClick(Object sender, EventArgs e){
      var dialog = new OpenFileDialog();
      dialog.CheckFileExists = true;
      dialog.Filter = "XML Files|*.xml|All files|*.*";
      
      if(dialog.ShowDialog(this) != DialogResult.OK){
          return;
      }
     
     // The file is fully read before any pane is touched.
     var serializer = new XmlSerializer(typeof(AppInfo));    
     AppInfo appData;
     try{
         using(var sr = new StreamReader(dialog.FileName)){     
             // The reader rejects DTDs and, with a null resolver, does not fetch external
             // resources while parsing.
             var reader = XmlReader.Create(sr, new XmlReaderSettings{ DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
             appData = (AppInfo)serializer.Deserialize(reader);     
         }
     } catch(Exception err){
         MessageBox.Show("Error importing info:\n" + err.Message);
         // Returning here leaves the current panes untouched when the file cannot be read.
         return;
     }
     
     // Imported panes get fresh numbers from _cPane; the saved name and other data come from
     // ImportInfo.
     ClearPanes();
     
     foreach(var info in appData.Stopwatches){
         var pane = AddNewPane();
         pane.ImportInfo(info);
     }
  }
  
  public virtual void PaneCloseRequest(Object sender, EventArgs e){
    // The sender must be the StopWatchPane that raised the event; any other object makes this cast
    // throw.
    var pane = (StopWatchPane)sender;
    if(_panes.Contains(pane)){
      RemovePane(pane);
    } else {
      MessageBox.Show("Internal error.");
    }
  }
  
  /// <summary>
  /// The shared clock is started lazily, and its elapsed milliseconds are written into e, which is
  /// how the raising pane gets its timestamp back.
  /// </summary>
  public virtual void PaneClockRequest(Object sender, ClockEventArgs e){
      if(!_hpTimer.IsRunning){
          _hpTimer.Start();
      }
      
      e.Timestamp = _hpTimer.ElapsedMilliseconds;
  }
}
