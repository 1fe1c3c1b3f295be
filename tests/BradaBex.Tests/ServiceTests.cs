/*
 * Checks that GetData echoes its value as "You entered: 5", and that the service answers again
 * after it is sent a value that is not a number.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace BradaBex.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void GetDataEchoesTheValue()
        {
            Assert.Equal("You entered: 5", Api.Get("GetData?value=5").GetValue<string>());
        }
    }

    // Runs alone, after the other tests: the unreadable request stops the service until the start brings it back.
    [CollectionDefinition(nameof(RestartTests), DisableParallelization = true)]
    [Collection(nameof(RestartTests))]
    public class RestartTests
    {
        [Fact]
        public void ServiceAnswersAgainAfterARequestItCannotRead()
        {
            try { Api.Get("GetData?value=abc"); } catch (Exception) { }
            var watch = Stopwatch.StartNew();
            while (true)
            {
                // Any exception, a failed Assert included, waits 500 ms and tries again; once 30
                // seconds have passed the filter stops matching and the last exception fails the
                // test.
                try { Assert.Equal("You entered: 5", Api.Get("GetData?value=5").GetValue<string>()); return; }
                catch (Exception) when (watch.Elapsed < TimeSpan.FromSeconds(30)) { Thread.Sleep(500); }
            }
        }
    }
}
