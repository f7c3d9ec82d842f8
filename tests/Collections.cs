using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("SFD.Tests.StartupFirstOrderer", "SFD.Tests")]

namespace SFD.Tests
{
    /// <summary>
    /// The test collections run one after another (xunit.runner.json): the game started through Program.Main first, in a domain no other test
    /// has changed yet, as it starts alone; then the others by name
    /// </summary>
    public class StartupFirstOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // Startup runs first; the rest go by ordinal name, so their order is fixed whatever
            // the culture or discovery order.
            return testCollections.OrderBy(c => c.DisplayName == "Startup" ? 0 : 1).ThenBy(c => c.DisplayName, StringComparer.Ordinal);
        }
    }
}
