using Xunit;

// Tests share the process-wide service addresses, the audio folder and the companion port: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SettingsTests
{
    [Fact]
    public void NumbersTypedIntoTheWindowParseWithAPoint()
    {
        Assert.Equal(1.5, "1.5".ParseDouble());
        Assert.Equal(0d, "not a number".ParseDouble());
    }
}
