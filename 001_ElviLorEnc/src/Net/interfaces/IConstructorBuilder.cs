/*
 * Fluent contract: generic types, argument types and binding flags are set by chained calls that
 * return the builder, then New creates the object.
 */
namespace ElviLor.Enc.Net.interfaces {
    using System;
    using System.Reflection;

    public interface IConstructorBuilder {
        IConstructorBuilder Generic(params Type[] genericType);
        IConstructorBuilder Arguments(params Type[] argumentType);
        IConstructorBuilder BindingFlags(BindingFlags flag);
        object New(params object[] parameters);
    }
}
