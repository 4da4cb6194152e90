/*
 * Pairs one actor with its acquisition data in an immutable record.
 */
namespace Valnovan.Monitoring.Agent.Model;

public record ActivityEntry<TActor, TAcquisition>
{
    public required TActor Actor { get; init; }
    public required TAcquisition Acquisition { get; init; }
}
