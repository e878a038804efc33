/*
 * Static extension helpers for sequences: ranges, building dictionaries, splitting by a predicate,
 * picking elements with extreme keys, running totals with weighted random draws, and small
 * sequence builders. Methods that use yield are lazy and do their work only when enumerated, while
 * Split, ToDictionary, Best, BestMany, DrawRandomWeighted and the FirstInOrder family run at once.
 * Every public FirstInOrder and LastInOrder overload funnels into one private scan, where the sign
 * of a factor picks smallest or largest. DrawRandomWeighted builds on the running totals from
 * AccumulatedScore, and the only state used across calls is the Random that callers pass in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace InGame.Utils
{
    static class LinqEx
    {
        #region Ranging

        /// <summary>
        /// Counts down from first+count-1 to first, so first 3 and count 4 yield 6, 5, 4, 3; a
        /// count of zero or less yields nothing.
        /// </summary>
        public static IEnumerable<int> ReverseRange(int first, int count)
        {
            for (int i = first + count - 1; i >= first; i--) yield return i;
        }

        #endregion

        #region Dictionary typed member 

        /// <summary>
        /// Add throws on a duplicate key instead of overwriting it, so the source must have
        /// distinct keys.
        /// </summary>
        public static Dictionary<K, V> ToDictionary<K, V>(this IEnumerable<KeyValuePair<K, V>> source)
        {
            Dictionary<K, V> dictionary = new Dictionary<K, V>();
            foreach (KeyValuePair<K, V> vKeyValuePair in source)
            {
                dictionary.Add(vKeyValuePair.Key, vKeyValuePair.Value);
            }
            return dictionary;
        }

        #endregion

        #region Enumerable splitting

        /// <summary>
        /// Runs one eager pass in which every element lands in exactly one of the two new lists,
        /// keeping its relative order.
        /// </summary>
        public static void Split<TSource>(this IEnumerable<TSource> source, Predicate<TSource> pred,
            out List<TSource> yes, out List<TSource> no)
        {
            yes = new List<TSource>();
            no = new List<TSource>();
            foreach (var o in source)
                if (pred(o)) yes.Add(o);
                else no.Add(o);
        }

        #endregion

        /// <summary>
        /// Yields the same value n times, so for a reference type every entry is the same object; n
        /// of zero or less gives an empty sequence.
        /// </summary>
        public static IEnumerable<TSource> AsRepeatedEnumerable<TSource>(this TSource source, int n)
        {
            for (int i = 0; i < n; i++) yield return source;
        }

        /// <summary>
        /// Lazy: each enumeration calls Clone again and returns fresh copies, and how deep they are
        /// depends on each type's Clone.
        /// </summary>
        public static IEnumerable<TSource> CloneDeep<TSource>(this IEnumerable<TSource> source)
            where TSource : ICloneable
        {
            return Enumerable.Select(source, i => (TSource)i.Clone());
        }

        /// <summary>
        /// The identity Select hands out struct values, which are copied by value; the result still
        /// reads the source at enumeration time.
        /// </summary>
        public static IEnumerable<TSource> Clone<TSource>(this IEnumerable<TSource> source)
            where TSource : struct
        {
            return Enumerable.Select(source, i => i);
        }

        /// <summary>
        /// Wraps the index modulo the count, so index 7 over three elements gives element 1; empty
        /// gives default, and a negative index keeps its sign under %, which ElementAt rejects. The
        /// source is enumerated up to three times.
        /// </summary>
        public static TSource ElementAtChecked<TSource>(this IEnumerable<TSource> source, int index)
        {
            return source.Any() ? source.ElementAt(index % source.Count()) : default(TSource);
        }

        /// <summary>
        /// Keeps the element whose key is smallest under the comparator, since Compare(min, item)
        /// &gt; 0 means item is smaller; ties keep the earliest, so keys 5, 2, 2 return the second
        /// element. Empty returns default.
        /// </summary>
        public static TSource Best<TSource, TIndex>(this IEnumerable<TSource> source, Func<TSource, TIndex> selector,
            Comparer<TIndex> comparator)
        {
            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    TSource result = enumerator.Current;
                    var min = selector(enumerator.Current);
                    while (enumerator.MoveNext())
                    {
                        var item = selector(enumerator.Current);
                        if (comparator.Compare(min, item) > 0)
                        {
                            min = item;
                            result = enumerator.Current;
                        }
                    }
                    return result;
                }
            }
            return default(TSource);
        }

        //本来なら IEnumerable<int> ProjectMin のような名前にしたいところだが，LINQの一部の関数のオーバーロードと型（引数）が激突する

        public static TSource Best<TSource, TIndex>(this IEnumerable<TSource> source, Func<TSource, TIndex> selector)
        {
            // Uses the default ordering; pass a reversing Comparer to the other overload to get
            // the largest key.
            return source.Best(selector, Comparer<TIndex>.Default);
        }

        /// <summary>
        /// Lazy: matching elements are yielded as they are reached, non-matching ones are buffered
        /// and yielded after the source ends, so 1, 2, 3, 4 with an even test gives 2, 4, 1, 3.
        /// </summary>
        public static IEnumerable<TSource> Partition<TSource>(this IEnumerable<TSource> source,
            Func<TSource, bool> selector)
        {
            List<TSource> nos = new List<TSource>();
            foreach (TSource o in source)
            {
                if (selector(o)) yield return o; else nos.Add(o);
            }
            foreach (TSource o in nos)
            {
                yield return o;
            }
        }

        /// <summary>
        /// Collects every element tied for the smallest key, in source order; keys 3, 1, 2, 1
        /// return the second and fourth elements.
        /// </summary>
        [SuppressMessage("ReSharper", "ArrangeRedundantParentheses")]
        public static List<TSource> BestMany<TSource, TIndex>(this IEnumerable<TSource> source,
            Func<TSource, TIndex> selector, Comparer<TIndex> comparator)
        {
            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    List<TSource> result = new List<TSource> { enumerator.Current };
                    var min = selector(enumerator.Current);
                    while (enumerator.MoveNext())
                    {
                        var now = selector(enumerator.Current);
                        // Acts only on the exact results 1, which starts a new list, and 0, which
                        // adds a tie; any other return value leaves the list as it is.
                        switch (comparator.Compare(min, now))
                        {
                            case 1:
                                min = now;
                                result.Clear();
                                result.Add(enumerator.Current);
                                break;
                            case 0:
                                result.Add(enumerator.Current);
                                break;
                        }
                    }
                    return result;
                }
            }
            // An empty source gives a new empty list rather than null.
            return new List<TSource>();
        }

        public static List<TSource> BestMany<TSource, TIndex>(this IEnumerable<TSource> source,
            Func<TSource, TIndex> selector)
        {
            return source.BestMany(selector, Comparer<TIndex>.Default);
        }

        /// <summary>
        /// Pairs each element with the running total including its own score, so scores 2, 3, 5
        /// give totals 2, 5, 10.
        /// </summary>
        public static IEnumerable<KeyValuePair<TSource, int>> AccumulatedScore<TSource>(
            this IEnumerable<TSource> source, Func<TSource, int> selector)
        {
            int sum = 0;
            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    sum += selector(enumerator.Current);
                    yield return new KeyValuePair<TSource, int>(enumerator.Current, sum);
                }
            }
        }

        /// <summary>
        /// Same running total as the int version, summed in float.
        /// </summary>
        public static IEnumerable<KeyValuePair<TSource, float>> AccumulatedScore<TSource>(
            this IEnumerable<TSource> source, Func<TSource, float> selector)
        {
            float sum = 0.0f;
            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    sum += selector(enumerator.Current);
                    yield return new KeyValuePair<TSource, float>(enumerator.Current, sum);
                }
            }
        }

        /// <summary>
        /// Picks rand in [0, sum) and returns the first element whose total exceeds it: with
        /// weights 2, 3, 5, rand 0–1 picks the first, 2–4 the second and 5–9 the third. Zero-weight
        /// elements are never chosen. A total of 0 gives default, and a negative total makes
        /// Random.Next throw.
        /// </summary>
        public static TSource DrawRandomWeighted<TSource>(this IEnumerable<TSource> source,
            Func<TSource, int> weightSelector, Random random)
        {
            var cumulative = source.AccumulatedScore(weightSelector).ToArray();
            if (cumulative.Length > 0)
            {
                int sum = cumulative[cumulative.Length - 1].Value;
                int rand = random.Next(sum);
                return cumulative.FirstOrDefault(v => rand < v.Value).Key;
            }
            return default(TSource);
        }

        public static TSource DrawRandomWeighted<TSource>(this IEnumerable<TSource> source,
            Func<TSource, float> weightSelector, Random random)
        {
            var cumulative = source.AccumulatedScore(weightSelector).ToArray();
            if (cumulative.Length > 0)
            {
                float sum = cumulative[cumulative.Length - 1].Value;
                // Compares a value in [0, 1) with each normalized total, and the last total
                // divided by itself is 1, so the last element is reached if nothing earlier
                // matched; a zero total makes every ratio NaN and returns default.
                double rand = random.NextDouble();
                return cumulative.FirstOrDefault(v => rand < v.Value / sum).Key;
            }
            return default(TSource);
        }

        /// <summary>
        /// Returns the element with the smallest key under the default comparer and discards the
        /// key.
        /// </summary>
        public static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            TKey resultKey;
            return source.FirstInOrder(keySelector, out resultKey);
        }

        public static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, out TKey key)
        {
            return source.FirstInOrder(keySelector, Comparer<TKey>.Default, 1, out key);
        }

        public static TSource LastInOrder<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            TKey resultKey;
            return source.LastInOrder(keySelector, out resultKey);
        }


        /// <summary>
        /// A factor of -1 flips every comparison, so this returns the element with the largest key.
        /// </summary>
        public static TSource LastInOrder<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, out TKey key)
        {
            return source.FirstInOrder(keySelector, Comparer<TKey>.Default, -1, out key);
        }


        public static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer)
        {
            TKey resultKey;
            return source.FirstInOrder(keySelector, keyComparer, out resultKey);
        }

        public static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer, out TKey key)
        {
            return source.FirstInOrder(keySelector, keyComparer, 1, out key);
        }

        public static TSource LastInOrder<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer)
        {
            TKey resultKey;
            return source.LastInOrder(keySelector, keyComparer, out resultKey);
        }


        public static TSource LastInOrder<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, IComparer<TKey> keyComparer, out TKey key)
        {
            return source.FirstInOrder(keySelector, keyComparer, -1, out key);
        }

        static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector,
            IComparer<TKey> keyComparer, int factor)
        {
            TKey resultKey;
            return source.FirstInOrder(keySelector, keyComparer, factor, out resultKey);
        }

        /// <summary>
        /// Shared scan behind every FirstInOrder and LastInOrder overload. The strict &lt; 0 test
        /// keeps the earliest element among ties, and on empty input both result and key stay
        /// default.
        /// </summary>
        static TSource FirstInOrder<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector,
            IComparer<TKey> keyComparer, int factor, out TKey key)
        {
            TSource result = default(TSource);
            key = default(TKey);

            using (IEnumerator<TSource> enumerator = source.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    result = enumerator.Current;
                    key = keySelector(enumerator.Current);
                }
                while (enumerator.MoveNext())
                {
                    TSource current = enumerator.Current;
                    TKey currentKey = keySelector(current);
                    if (factor * keyComparer.Compare(currentKey, key) < 0)
                    {
                        result = current;
                        key = currentKey;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lazily wraps one value as a sequence.
        /// </summary>
        internal static IEnumerable<T> AsSingleElement<T>(this T source)
        {
            yield return source;
        }

        /// <summary>
        /// Yields the params array in order; the array is read only at enumeration, so later
        /// changes to a passed array show up.
        /// </summary>
        internal static IEnumerable<T> IEnumerable<T>(params T[] items)
        {
            foreach (var item in items)
                yield return item;
        }

        /// <summary>
        /// Yields source, then selector(source), and so on until null; a selector that never
        /// returns null makes the sequence endless.
        /// </summary>
        internal static IEnumerable<T> GetChain<T>(this T source, Func<T, T> selector) where T : class
        {
            while (source != null)
            {
                yield return source;
                source = selector(source);
            }
        }

        /// <summary>
        /// Sorts by a random key per element; each enumeration draws new keys from random, so the
        /// order differs every time it is enumerated.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random random)
        {
            return source.OrderBy(u => random.Next());
        }
    }
}
