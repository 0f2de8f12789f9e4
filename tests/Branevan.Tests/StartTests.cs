/*
 * Tests that SingleInstance hands a later start's command line to the listener of the first, both
 * for an argument containing a space and for no arguments. A name unique to each run keeps the
 * test clear of a running copy of the program.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Shell;
using Xunit;

namespace Branevan.Tests
{
    public class StartTests
    {
        [Fact]
        public void ASecondStartHandsItsCommandLineToTheFirst()
        {
            string name = "Branevan" + Guid.NewGuid().ToString("N");
            var received = new BlockingCollection<string[]>();
            SingleInstance.Listen(name, received.Add);
            string[] args;

            SingleInstance.Send(name, new[] { "/photos/a b.jpg" });
            // The timeout fails the test instead of blocking when nothing arrives.
            Assert.True(received.TryTake(out args, TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "/photos/a b.jpg" }, args);

            SingleInstance.Send(name, new string[0]);
            Assert.True(received.TryTake(out args, TimeSpan.FromSeconds(10)));
            Assert.Empty(args);
        }
    }
}
