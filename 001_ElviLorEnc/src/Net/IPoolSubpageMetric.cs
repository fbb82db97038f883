/*
 * Reports a subpage's maximum and available element counts, element size and page size.
 */
namespace ElviLor.Enc.Net;

public interface IPoolSubpageMetric
{
    int MaxNumElements { get; }
    int NumAvailable { get; }
    int ElementSize { get; }
    int PageSize { get; }
}
