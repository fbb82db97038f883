/*
 * Supplies the validation rules that apply to a given object instance.
 */
namespace ElviLor.Enc.Presentation;

public interface IValidationRuleProvider
{
    IEnumerable<IValidationRule> GetRules(object instance);
}
