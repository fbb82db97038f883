/*
 * Internal contract mapping an OpType to a predicate over a nullable object.
 */
using System.Reactive.Subjects;

namespace ElviLor.Enc.Presentation;

internal interface INumericCondition
{
    Func<object?, bool> GetCondition(OpType op);
} 
