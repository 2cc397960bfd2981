/*
 * Carries a millisecond timestamp that the ClockRequest handler writes back for the pane raising
 * the event.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Cobra.Lang;

public class ClockEventArgs : EventArgs{
  
  protected long _timestamp;
  
  public virtual long Timestamp{
    get { return _timestamp; }
    set { _timestamp = value; }
  }

}
