namespace BrilaNor.Tests.Support;

/// <summary>Waits, bounded, for work a presenter or service starts without returning it.</summary>
public static class Wait
{
    public static Task Until(Func<bool> condition, int seconds = 10) => Until(() => Task.FromResult(condition()), seconds);

    public static async Task Until(Func<Task<bool>> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!await condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting");
            await Task.Delay(20);
        }
    }
}
