/*
 * Fluent reflection contract: generic arguments, parameter types and binding flags are chained,
 * then Create builds the object.
 */
using System.Reflection;

namespace ElviLor.Enc.Common;

public interface IConstructorBuilder
{
    IConstructorBuilder Generic(params Type[] genericType);

    IConstructorBuilder Arguments(params Type[] argumentType);

    IConstructorBuilder BindingFlags(BindingFlags flag);

    object Create(params object[] parameters);
}
