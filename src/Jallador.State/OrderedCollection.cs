namespace Jallador.State
{
    /// <summary>
    /// The ordered collection of an <see cref="IOrderedCollectionContainer{TItem}"/>; named by that
    /// interface only, it has no members yet.
    /// </summary>
    public class OrderedCollection<TItem>
    {
    }
}
