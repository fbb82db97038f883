/*
 * Bundles settings for a distance measurement; the constructor defaults to a new paint, unit NM,
 * text size zero and line mode.
 */
using System;

namespace ElviLorPresentation
{
  public class DistanceCalculatorOptions 
  {
    public EncPaint Color;
    public UnitType UnitType;  
    public Int16 TextSize;  
    public DistanceType DistanceType;     

    public DistanceCalculatorOptions()
    {
      Color = new EncPaint();
      UnitType = UnitType.NM;
      TextSize = 0; 
      DistanceType = DistanceType.Line;
    }
  }
}
