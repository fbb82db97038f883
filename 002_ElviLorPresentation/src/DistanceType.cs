/*
 * Picks line or area measurement, backed by Int16 with Line as zero.
 */
using System;

namespace ElviLorPresentation
{ 
  public enum DistanceType : Int16
  {
    Line = 0,
    Area = 1,

  } 

}
