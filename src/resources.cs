/*
 * Lazily loads the button and pane images from PNG files under resources/, relative to the working
 * directory. Each property reads its file on first access and caches the Image in a static field,
 * so later calls return the same instance, shared by every control that uses it.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Cobra.Lang;

public static class Resources{
  private static Image _imgDefIcon;
  private static Image _imgLap;
  private static Image _imgPause;
  private static Image _imgPlay;
  private static Image _imgPlayAll;
  private static Image _imgPlus;
  private static Image _imgMinus;
  private static Image _imgReset;
  private static Image _imgStop;

  /// <summary>
  /// If Image.FromFile throws for a missing or unreadable file, the exception reaches the caller
  /// and the field stays null, so the next access tries the file again.
  /// </summary>
  public static Image DefaultIcon { get
    {
      if(_imgDefIcon == null){
          _imgDefIcon = Image.FromFile("resources/default_icon.png");
      }
      
      return _imgDefIcon;
    }
  }
  
  public static Image Lap { get
    {
      if(_imgLap == null){
          _imgLap = Image.FromFile("resources/lap.png");
      }
      
      return _imgLap;
    }
  }
  
  public static Image Pause { get
    {
      if(_imgPause == null){
          _imgPause = Image.FromFile("resources/pause.png");
      }
      
      return _imgPause;
    }
  }
  
  public static Image Play { get
    {
      if(_imgPlay == null){
          _imgPlay = Image.FromFile("resources/play.png");
      }
      
      return _imgPlay;
    }
  }
  
  public static Image PlayAll { get
    {
      if(_imgPlayAll == null){
          _imgPlayAll = Image.FromFile("resources/play_all.png");
      }
      
      return _imgPlayAll;
    }
  }
  
  public static Image Plus { get
    {
      if(_imgPlus == null){
          _imgPlus = Image.FromFile("resources/plus.png");
      }
      
      return _imgPlus;
    }
  }
  
  public static Image Minus { get
    {
      if(_imgMinus == null){
          _imgMinus = Image.FromFile("resources/minus.png");
      }
      
      return _imgMinus;
    }
  }
  
  public static Image Reset { get
    {
      if(_imgReset == null){
          _imgReset = Image.FromFile("resources/reset.png");
      }
      
      return _imgReset;
    }
  }
  
  public static Image Stop { get
    {
      if(_imgStop == null){
          _imgStop = Image.FromFile("resources/stop.png");
      }
      
      return _imgStop;
    }
  }
}
