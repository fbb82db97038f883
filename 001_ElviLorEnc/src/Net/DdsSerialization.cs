namespace ElviLor.Enc.Net;

/// <summary>
/// Start hook run by the module initializer before the assembly's types are used. No serializer
/// needs registering, so there is nothing to set up; it never throws.
/// </summary>
public static class DdsSerialization
{
    public static void Initialize()
    {
    }
}
