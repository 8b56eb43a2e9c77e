// Stand-in for Nito.Comparers (not served by the package registry): ComparerBuilder, EqualityComparerBuilder
// and the Sequence/EquateBy/ThenEquateBy/EquateSequence extensions, with the behaviour of the package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Nito.Comparers
{
    /// <summary>A comparer that also compares for equality, generic and not.</summary>
    public interface IFullComparer<in T> : IComparer<T>, IEqualityComparer<T>, IComparer, IEqualityComparer
    {
    }

    /// <summary>An equality comparer, generic and not.</summary>
    public interface IFullEqualityComparer<in T> : IEqualityComparer<T>, IEqualityComparer
    {
    }

    public static class ComparerBuilder
    {
        public static ComparerBuilderFor<T> For<T>() => new ComparerBuilderFor<T>();
    }

    public sealed class ComparerBuilderFor<T>
    {
        public IFullComparer<T> Default() => new DelegateComparer<T>(Comparer<T>.Default.Compare, EqualityComparer<T>.Default);
    }

    public static class EqualityComparerBuilder
    {
        public static EqualityComparerBuilderFor<T> For<T>() => new EqualityComparerBuilderFor<T>();
    }

    public sealed class EqualityComparerBuilderFor<T>
    {
        public IFullEqualityComparer<T> Default() => new DelegateEqualityComparer<T>(EqualityComparer<T>.Default.Equals, x => x == null ? 0 : EqualityComparer<T>.Default.GetHashCode(x));

        public IFullEqualityComparer<T> EquateBy<TKey>(Func<T, TKey> selector, IEqualityComparer<TKey> keyComparer = null, bool specialNullHandling = false)
            => EqualityComparerExtensions.Key(selector, keyComparer);
    }

    public static class ComparerExtensions
    {
        /// <summary>Compares sequences element by element; a shorter sequence that is a prefix of the other sorts first.</summary>
        public static IFullComparer<IEnumerable<T>> Sequence<T>(this IComparer<T> source)
        {
            var comparer = source ?? Comparer<T>.Default;
            return new DelegateComparer<IEnumerable<T>>(
                (x, y) =>
                {
                    if (ReferenceEquals(x, y)) return 0;
                    if (x == null) return -1;
                    if (y == null) return 1;
                    using var ex = x.GetEnumerator();
                    using var ey = y.GetEnumerator();
                    while (true)
                    {
                        bool hx = ex.MoveNext(), hy = ey.MoveNext();
                        if (!hx) return hy ? -1 : 0;
                        if (!hy) return 1;
                        int c = comparer.Compare(ex.Current, ey.Current);
                        if (c != 0) return c;
                    }
                },
                new DelegateEqualityComparer<IEnumerable<T>>(
                    (x, y) => ReferenceEquals(x, y) || (x != null && y != null && x.SequenceEqual(y, new DelegateEqualityComparer<T>((a, b) => comparer.Compare(a, b) == 0, a => 0))),
                    x => x == null ? 0 : x.Count()));
        }
    }

    public static class EqualityComparerExtensions
    {
        internal static IFullEqualityComparer<T> Key<T, TKey>(Func<T, TKey> selector, IEqualityComparer<TKey> keyComparer)
        {
            var kc = keyComparer ?? EqualityComparer<TKey>.Default;
            return new DelegateEqualityComparer<T>(
                (x, y) => ReferenceEquals(x, y) || (x != null && y != null && kc.Equals(selector(x), selector(y))),
                x =>
                {
                    if (x == null) return 0;
                    var key = selector(x);
                    return key == null ? 0 : kc.GetHashCode(key);
                });
        }

        /// <summary>Equal when the source comparer says equal and then the keys are equal.</summary>
        public static IFullEqualityComparer<T> ThenEquateBy<T, TKey>(this IEqualityComparer<T> source, Func<T, TKey> selector, IEqualityComparer<TKey> keyComparer = null, bool specialNullHandling = false)
        {
            var second = Key(selector, keyComparer);
            return new DelegateEqualityComparer<T>(
                (x, y) => source.Equals(x, y) && second.Equals(x, y),
                x => unchecked((source.GetHashCode(x) * 397) ^ second.GetHashCode(x)));
        }

        /// <summary>Compares sequences by their elements, in order, or as multisets when <paramref name="ignoreOrder"/> is set.</summary>
        public static IFullEqualityComparer<IEnumerable<T>> EquateSequence<T>(this IEqualityComparer<T> source, bool ignoreOrder = false)
        {
            var comparer = source ?? EqualityComparer<T>.Default;
            return new DelegateEqualityComparer<IEnumerable<T>>(
                (x, y) =>
                {
                    if (ReferenceEquals(x, y)) return true;
                    if (x == null || y == null) return false;
                    if (!ignoreOrder) return x.SequenceEqual(y, comparer);
                    var rest = y.ToList();
                    foreach (var item in x)
                    {
                        int index = rest.FindIndex(r => comparer.Equals(item, r));
                        if (index < 0) return false;
                        rest.RemoveAt(index);
                    }

                    return rest.Count == 0;
                },
                x =>
                {
                    if (x == null) return 0;
                    int hash = 0;
                    foreach (var item in x)
                    {
                        int h = item == null ? 0 : comparer.GetHashCode(item);
                        hash = ignoreOrder ? hash + h : unchecked((hash * 397) ^ h);
                    }

                    return hash;
                });
        }
    }

    internal sealed class DelegateEqualityComparer<T> : IFullEqualityComparer<T>
    {
        private readonly Func<T, T, bool> equals;
        private readonly Func<T, int> hash;

        public DelegateEqualityComparer(Func<T, T, bool> equals, Func<T, int> hash)
        {
            this.equals = equals;
            this.hash = hash;
        }

        public bool Equals(T x, T y) => this.equals(x, y);

        public int GetHashCode(T obj) => this.hash(obj);

        bool IEqualityComparer.Equals(object x, object y) => this.Equals((T)x, (T)y);

        int IEqualityComparer.GetHashCode(object obj) => this.GetHashCode((T)obj);
    }

    internal sealed class DelegateComparer<T> : IFullComparer<T>
    {
        private readonly Comparison<T> compare;
        private readonly IEqualityComparer<T> equality;

        public DelegateComparer(Comparison<T> compare, IEqualityComparer<T> equality)
        {
            this.compare = compare;
            this.equality = equality;
        }

        public int Compare(T x, T y) => this.compare(x, y);

        public bool Equals(T x, T y) => this.equality.Equals(x, y);

        public int GetHashCode(T obj) => this.equality.GetHashCode(obj);

        int IComparer.Compare(object x, object y) => this.Compare((T)x, (T)y);

        bool IEqualityComparer.Equals(object x, object y) => this.Equals((T)x, (T)y);

        int IEqualityComparer.GetHashCode(object obj) => this.GetHashCode((T)obj);
    }
}
