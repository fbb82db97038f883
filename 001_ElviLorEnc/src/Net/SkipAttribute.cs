using System;

namespace ElviLor.Enc.Net;

/// <summary>
/// Method to ignore on events.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class SkipAttribute : Attribute { }
