/*
 * Checks one monitoring sample and reports the outcome through IValidationResult.
 */
namespace ElviLor.Enc.Net;

public interface IMonitoringRule
{
    IValidationResult Validate(IMonitoringSample sample);
}
