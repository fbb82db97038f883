/*
 * A constant identified by both an integer Id and a string Name.
 */
namespace ElviLor.Enc.Net;

public interface IConstant
{
    int Id { get; }
    string Name { get; }
}
