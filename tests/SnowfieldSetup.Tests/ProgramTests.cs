/*
 * Checks that Program.Log appends to snowfield-setup.log in the temp folder, using a GUID so the
 * entry is unique.
 */
using Xunit;

namespace SnowfieldSetup.Tests;

public class ProgramTests
{
    [Fact]
    public void LogAppendsToTheFileInTheTempFolder()
    {
        var message = "test entry " + Guid.NewGuid().ToString("N");
        Program.Log(message);
        Assert.Contains(message, File.ReadAllText(Path.Combine(Path.GetTempPath(), "snowfield-setup.log")));
    }
}
