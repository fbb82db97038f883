namespace ElviLor.Enc.Net;

/// <summary>
/// Marker for the serializers handed to recording units (IRecordingUnit.Serializer, IBinarySerializer).
/// </summary>
public interface ISerializer
{
}
