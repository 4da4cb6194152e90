/*
 * The sources are tried in order and the first non-null token is returned. A null means the source
 * is not configured, and the next is tried. An exception is logged and remembered before moving
 * on. Cancellation is never caught, so it ends the loop at once. When all sources are exhausted,
 * the first remembered failure is rethrown; otherwise null is returned.
 */
using System.Runtime.ExceptionServices;

namespace Valnovan.Monitoring.Agent.Services;

public class MultiTokenSource : ITokenSource
{
    protected System.Collections.ObjectModel.ReadOnlyCollection<ITokenSource> Sources { get; }

    /// <summary>
    /// The params array is copied into a new list, so later changes to the array do not reach
    /// Sources.
    /// </summary>
    public MultiTokenSource(params ITokenSource[] sources)
        : this(sources.ToList().AsReadOnly())
    {
    }

    public MultiTokenSource(System.Collections.ObjectModel.ReadOnlyCollection<ITokenSource> sources)
    {
        Sources = sources;
    }

    public virtual async ValueTask<string?> TryGetToken(CancellationToken cancellationToken = default)
    {
        // A source that is not configured on this machine yields no token and is passed over. One that is configured but cannot be reached -
        // a store that cannot be read, a broker with no network - yields no token either, and only ends the attempt when no other source
        // produces one: an operator is best served by learning why the token is missing rather than being pointed at a source that was never going to answer.
        ExceptionDispatchInfo? failure = null;

        foreach (var source in Sources)
        {
            try
            {
                if (await source.TryGetToken(cancellationToken).ConfigureAwait(false) is { } token)
                {
                    Log.Info($"Authenticated through {source.GetType().Name}.");
                    return token;
                }

                Log.Info($"{source.GetType().Name} is not configured on this device; trying the next source.");
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Log.Warn($"{source.GetType().Name} could not be reached: {exception.Message}");
                // Only the first failure is kept; later ones appear only in the log.
                failure ??= ExceptionDispatchInfo.Capture(exception);
            }
        }

        if (failure is not null)
        {
            Log.Error("No token source produced a token, and at least one could not be reached.");
            // Rethrowing through ExceptionDispatchInfo keeps the exception's original stack trace.
            failure.Throw();
        }

        Log.Warn("No token source is configured on this device, so nothing can be reported.");
        // This is reached only when every source returned null without throwing, which includes
        // the case of an empty Sources.
        return null;
    }
}
