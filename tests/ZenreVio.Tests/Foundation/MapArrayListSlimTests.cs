using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HelperLibrary;
using Xunit;

namespace ZenreVio.Tests.Foundation
{
    public class MapArrayListSlimTests
    {
        // The same steps as Functions.ConvertToColor, with the parsed colour replaced by a number.
        private static int GetCached(MapArrayListSlim<string, int> map, string key, int parsed)
        {
            int idx = map.BinarySearch(key);
            if (idx >= 0)
            {
                return map[idx].Value;
            }

            if (map.ArrayLock.TryEnterWriteLock(map.MillisecondsTimeout))
            {
                try
                {
                    idx = map.BinarySearch(key);
                    if (idx < 0)
                    {
                        map.BinaryAdd(key, parsed);
                    }
                }
                finally
                {
                    map.ArrayLock.ExitWriteLock();
                }
            }
            return parsed;
        }

        [Fact]
        public void ColourCacheStaysSortedAndFindsWhatWasAdded()
        {
            var map = new MapArrayListSlim<string, int>(true, 100);
            string[] keys = { "#FF0000", "#00FF00", "#0000FF", "#FFFFFF", "#000000", "#808080" };

            // Several threads miss together; each key is still added once.
            Parallel.For(0, 48, i => GetCached(map, keys[i % keys.Length], i % keys.Length));

            Assert.Equal(keys.Length, map.Count);
            var stored = Enumerable.Range(0, map.Count).Select(i => map[i].Key).ToList();
            Assert.Equal(keys.OrderBy(k => k, Comparer<string>.Default).ToList(), stored);
            for (int i = 0; i < keys.Length; i++)
            {
                int idx = map.BinarySearch(keys[i]);
                Assert.True(idx >= 0);
                Assert.Equal(i, map[idx].Value);
                Assert.Equal(i, GetCached(map, keys[i], -1));
            }
            Assert.True(map.BinarySearch("#123456") < 0);
        }
    }
}
