/*
 * Lets a List<IRule> act as a stack whose top is the last element: Push appends, Peek reads the
 * last item and Pop removes it. Peek and Pop both throw InvalidOperationException on an empty
 * list.
 */
using System.Collections.Generic;

namespace Jallador.SceneGraph
{
    public static class ScopeStackExtensions
    {
        public static IRule Peek(this List<IRule> listAsStack)
        {
            int count = listAsStack.Count;
            if (listAsStack.Count == 0)
            {
                throw new System.InvalidOperationException();
            }

            return listAsStack[count - 1];
        }

        public static void Push(this List<IRule> listAsStack, IRule rule)
        {
            listAsStack.Add(rule);
        }

        public static void Pop(this List<IRule> listAsStack)
        {
            int count = listAsStack.Count;
            if (count == 0)
            {
                throw new System.InvalidOperationException();
            }

            listAsStack.RemoveAt(count - 1);
        }
    }
}
