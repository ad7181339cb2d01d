/*
 * Shuffles arrays in place with Unity's random generator.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Assets.Scripts.Helpers 
{
    public static class Utilities
    {
        /// <summary>
        /// Walks index1 cyclically through the positions and swaps each with a random position,
        /// loopCount times. It mutates and returns the same array. An empty array throws on i % 0
        /// when loopCount is positive.
        /// </summary>
        public static T[] Randomize<T>(T[] items, int loopCount = 100)
        {
            var itemCount = items.Length;

            for (int i = 0, cnt = loopCount; i < cnt; i++)
            {
                var index1 = i % itemCount;
                var index2 = Random.Range(0, itemCount);

                T temp = items[index1];
                items[index1] = items[index2];
                items[index2] = temp;
            }

            return items;
        }

        /// <summary>
        /// Returns the integers from..to-1 shuffled by 2·count swaps; for example, 3 and 6 give a
        /// permutation of [3,4,5]. Returns null when to &lt;= from.
        /// </summary>
        public static int[] RandomRange(int from, int to)
        {
            if (to <= from) return null;

            int count = to - from;
            int[] items = new int[count];

            for (int i = 0; i < count; i++) items[i] = from + i;

            for (int i = 0; i < count * 2; i++)
            {
                var index1 = i % count;
                var index2 = Random.Range(0, count);

                int temp = items[index1];
                items[index1] = items[index2];
                items[index2] = temp;
            }

            return items;
        }
    }
}
