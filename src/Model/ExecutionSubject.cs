using System.Globalization;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// What ran: the normalized path of an executable and the id of the program that file held.
/// </summary>
public sealed record ExecutionSubject
{
    public required string Executable { get; init; }
    public required string Program { get; init; }

    /// <summary>
    /// The program id of a file of the given length: the length in hexadecimal, so a file that is
    /// replaced by one of another size counts as another program.
    /// </summary>
    public static string GetProgram(ulong size) => size.ToString("x", CultureInfo.InvariantCulture);
}
