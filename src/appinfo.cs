/*
 * Root object that MainForm writes to and reads from XML, holding one StopWatchInfo per pane.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Cobra.Lang;

[Serializable]
public class AppInfo{
  
  public List<StopWatchInfo> Stopwatches;
  
  public AppInfo(){
    Stopwatches = new List<StopWatchInfo>();
  }
}
