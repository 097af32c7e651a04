using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
  public class Range : INotifyPropertyChanged
  {
    private double _minLimit = 0.0;
    private double _maxLimit = 0.0;
    private double _curMin = 0.0;
    private double _curMax = 0.0;
    /// <summary>
    /// Kept equal to the midpoint of the current window and recomputed whenever Update changes
    /// either bound.
    /// </summary>
    private double _curLevel = 0.0;

    public double MinLimit
    {
      get { return _minLimit; }
      // Raising the lower limit above the upper one drags the upper limit along, so SetLimits
      // never rejects this call.
      set { SetLimits(value, Math.Max(_maxLimit, value)); }
    }

    public double MaxLimit
    {
      get { return _maxLimit; }
      set { SetLimits(Math.Min(_minLimit, value), value); }
    }

    public double CurMin
    {
      get { return _curMin; }
      set { Update(value, _curMax); }
    }

    public double CurMax
    {
      get { return _curMax; }
      set { Update(_curMin, value); }
    }

    public double CurLevel
    {
      get { return _curLevel; }
      set { UpdateLevel(value); }
    }

    public Range()
    {        
    }
   
    public void Update(double min, double max)
    {
      // Enforces a minimum width of 0.1 before clamping; for example, min 2 and max 2 become 2 to
      // 2.1 with level 2.05.
      max = Math.Max(max, min + 0.1);
      min = Math.Min(Math.Max(min, _minLimit), _maxLimit);
      // Clamping can still leave zero width when the limits themselves are closer than 0.1 apart.
      max = Math.Max(Math.Min(max, _maxLimit), min);     
      if(min != _curMin || max != _curMax)
      {
        _curMin = min;
        _curMax = max;
        double delta = (_curMax - _curMin) / 2;
        _curLevel = _curMin + delta;
      }
      // Raised even when the window did not change.
      NotifyPropertyChanged("Range");
    }

    public void UpdateLevel(double level)
    {
      // Moves the window while keeping its width; for example, with limits 0 to 10 and window 2 to
      // 6, level 9 gives 7 to 11, which is pinned to 6 to 10.
      if (level != _curLevel)
      {
        double delta = (_curMax - _curMin) / 2;
        double min = level - delta;
        double max = level + delta;
        if(_minLimit > min)
        {
          min = _minLimit;
          max = _minLimit + (_curMax - _curMin);
        }
        else if(_maxLimit < max)
        {
          max = _maxLimit;
          min = _maxLimit - (_curMax - _curMin);
        }
        Update(min, max);
      }
    }
    
    public void SetLimits(double minMin, double maxMax)
    {
      // Inverted limits are ignored silently, leaving the old limits and window untouched.
      if(minMin > maxMax)
      {
        return;
      }
      _minLimit = minMin;
      _maxLimit = maxMax;      
      // Re-clamps the current window into the new limits.
      Update(_curMin, _curMax);
      NotifyPropertyChanged("Range");
    }

    private void NotifyPropertyChanged(String p)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(p));
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
