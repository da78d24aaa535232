using System;
using ClockStandIn;
using Xunit;

namespace ValvaVia.Tests
{
    /// <summary>Starts the stand-in clock (stubs/ClockStandIn) once for every test of the collection.</summary>
    public class StandInFixture : IDisposable
    {
        public StandInClock Clock { get; } = new StandInClock();

        public StandInFixture()
        {
            Clock.Start();
        }

        public void Dispose()
        {
            Clock.Stop();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
