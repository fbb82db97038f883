/*
 * Names three calculation kinds, backed by explicit 16-bit integer values.
 */
using System;


using System.Xml.Serialization;

namespace ElviLorPresentation
{
    public enum CalcType : Int16
    {
        Line = 0,
        RectArea = 1,
        CircleArea = 2
    }
}
