/*
 * Fluent contract like the constructor builder, with an added target instance; the chain ends in
 * Call, which either returns nothing or returns a T.
 */
namespace ElviLor.Enc.Net.interfaces {
    using System;
    using System.Reflection;

    public interface IMethodBuilder {
        IMethodBuilder Generic(params Type[] genericType);
        IMethodBuilder Arguments(params Type[] argumentType);
        IMethodBuilder BindingFlags(BindingFlags flag);
        IMethodBuilder Instance(object instance);
        void Call(params object[] args);
        T Call<T>(params object[] args);
    }
}
