using System;

namespace SnowfieldSetup;

/// <summary>Progress update during an install.</summary>
internal sealed record InstallProgress(InstallPhase Phase, double Percent, long Done, long Total);

/// <summary>The installer payload is missing or the bundle is damaged.</summary>
internal sealed class PayloadMissingException : Exception
{
    /// <summary>
    /// Carries a fixed message and no inner exception, so the log shows only that the payload is
    /// missing.
    /// </summary>
    public PayloadMissingException() : base("installer payload missing") { }
}

/// <summary>Result of a finished install.</summary>
internal sealed record InstallResult(bool ShortcutsCreated);
