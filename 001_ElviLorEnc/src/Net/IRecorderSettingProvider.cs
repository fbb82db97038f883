/*
 * Supplies recording settings per unit, updates them asynchronously, and initializes from a string
 * key.
 */
using System.Threading.Tasks;

namespace ElviLor.Enc.Net;

public interface IRecorderSettingProvider
{
    IRecorderSetting GetSetting(IRecordingUnit unit);

    Task UpdateSettingAsync(IRecordingUnit unit);
    Task InitializeAsync(string key);
}
