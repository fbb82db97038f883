/*
 * Gives access to an IDdsChannel through a single Channel property.
 */
namespace ElviLor.Enc.Net;

public interface IDdsProvider
{
    IDdsChannel Channel { get; }
}
