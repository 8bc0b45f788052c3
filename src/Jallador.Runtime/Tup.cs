/*
 * Two- and three-element holders with public writable fields; Tup.Create infers the type
 * arguments, so Tup.Create("a", 1) gives a Tup<string, int>.
 */
namespace Jallador.Runtime
{
    /// <summary>
    /// A pair of values.
    /// </summary>
    public class Tup<T0, T1>
    {
        public T0 E0;
        public T1 E1;

        public Tup(T0 e0, T1 e1)
        {
            E0 = e0;
            E1 = e1;
        }
    }

    /// <summary>
    /// A triple of values.
    /// </summary>
    public class Tup<T0, T1, T2>
    {
        public T0 E0;
        public T1 E1;
        public T2 E2;

        public Tup(T0 e0, T1 e1, T2 e2)
        {
            E0 = e0;
            E1 = e1;
            E2 = e2;
        }
    }

    public static class Tup
    {
        public static Tup<T0, T1> Create<T0, T1>(T0 e0, T1 e1)
        {
            return new Tup<T0, T1>(e0, e1);
        }

        public static Tup<T0, T1, T2> Create<T0, T1, T2>(T0 e0, T1 e1, T2 e2)
        {
            return new Tup<T0, T1, T2>(e0, e1, e2);
        }
    }
}
