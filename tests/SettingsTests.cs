using Xunit;

public class SettingsTests
{
    [Fact]
    public void NumbersTypedIntoTheWindowParseWithAPoint()
    {
        Assert.Equal(1.5, "1.5".ParseDouble());
        Assert.Equal(0d, "not a number".ParseDouble());
    }
}
