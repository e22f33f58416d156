using System;

namespace pelvaZa.Tests
{
    /// <summary>
    /// The settings that tests/run.sh exports for the servers it starts.
    /// </summary>
    static class TestEnv
    {
        public static string Get(string name) =>
            Environment.GetEnvironmentVariable("LAUNCHER_TEST_" + name)
            ?? throw new InvalidOperationException("LAUNCHER_TEST_" + name + " is not set: run the tests with tests/run.sh");
    }
}
