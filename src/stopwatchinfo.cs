/*
 * Per-pane record for the XML file: name, image path and lap strings as fields, with the three
 * TimeSpan values carried as text through Average, Total and Current.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Cobra.Lang;

[Serializable]
public class StopWatchInfo{
  
  public string Name;
  public string ImgPath;
  public List<string> Laps;
  
  /// <summary>
  /// XmlSerializer skips these TimeSpan fields; the string properties below represent them in the
  /// XML instead.
  /// </summary>
  [XmlIgnore]
  public TimeSpan TimeAverage;
  
  [XmlIgnore]
  public TimeSpan TimeTotal;
  
  [XmlIgnore]
  public TimeSpan TimeCurrent;
  
  public StopWatchInfo(){
    Laps = new List<string>();
  }
  
  public virtual string Average{
    get { return TimeAverage.ToString(); }
    set {
      var parsed = default(TimeSpan);
      // Null or text that TimeSpan.TryParse rejects becomes zero instead of failing the import.
      if(TimeSpan.TryParse(value, out parsed)){
        TimeAverage = parsed;
      } else {
        TimeAverage = TimeSpan.Zero;
      }
    }
  }
  
  public virtual string Total{
    get { return TimeTotal.ToString(); }
    set {
      var parsed = default(TimeSpan);
      if(TimeSpan.TryParse(value, out parsed)){
        TimeTotal = parsed;
      } else {
        TimeTotal = TimeSpan.Zero;
      }
    }
  }
  
  public virtual string Current{
    get { return TimeCurrent.ToString(); }
    set {
      var parsed = default(TimeSpan);
      if(TimeSpan.TryParse(value, out parsed)){
        TimeCurrent = parsed;
      } else {
        TimeCurrent = TimeSpan.Zero;
      }
    }
  }
}
