/*
 * A disposable topic with a filter expression and its parameters; each setter returns the topic,
 * so calls chain.
 */
using System;

using Rti.Dds.Topics;

namespace ElviLor.Enc.Net;

public interface IFilteredTopic : ITopic, IDisposable
{
    IFilteredTopic Expression(string expression);

    IFilteredTopic Parameters(params string[] parameters);
}
