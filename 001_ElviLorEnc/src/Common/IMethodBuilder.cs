/*
 * Fluent reflection contract that narrows a method by generic arguments, parameter types, binding
 * flags and target instance, then invokes it.
 */
using System.Reflection;

namespace ElviLor.Enc.Common;

public interface IMethodBuilder
{
    IMethodBuilder Generic(params Type[] genericType);

    IMethodBuilder Arguments(params Type[] argumentType);

    IMethodBuilder BindingFlags(BindingFlags flag);

    IMethodBuilder Instance(object instance);

    void Invoke(params object[] args);

    T Invoke<T>(params object[] args);
}
