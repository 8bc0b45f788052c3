/*
 * Declares collection and selection contracts for items of a given type: single or multiple
 * selection, ordered collection containers, and a non-generic set that exposes items as a
 * requested type.
 */
using System.Collections.Generic;

namespace Jallador.State
{
    public interface ICollectionSet
    {
        System.Type ItemType { get; }
        System.Type CollectionType { get; }

        IEnumerable<T> GetSelectedItemsAs<T>();
        IEnumerable<T> GetItemsAs<T>();
        IEnumerable<T> GetCollectionsAs<T>();
    }

    /// <summary>
    /// Inside the Jallador.State namespace, this declaration takes precedence over
    /// System.Collections.Generic.ICollection&lt;T&gt;, which is imported here by a using
    /// directive.
    /// </summary>
    public interface ICollection<T>
    {
        IEnumerable<T> Items { get; set; }

        void AddItem(T item);

        void AddItems(IEnumerable<T> items);

        void RemoveItem(T item);

        void RemoveItems(IEnumerable<T> items);

        void ClearItems();

        bool ContainsItem(T item);
    }

    public interface IMultiSelection<T>
    {
        void AddSelectedItem(T item);
        void AddSelectedItems(IEnumerable<T> items);

        void RemoveSelectedItem(T item);
        void RemoveSelectedItems(IEnumerable<T> items);

        void ClearSelectedItems();

        IEnumerable<T> SelectedItems { get; set; }
    }

    public interface ISingleSelection<T>
    {
        void ClearSelectedItem();

        bool HasSelectedItem { get; }

        T SelectedItem { get; set; }
    }

    public interface IOrderedCollectionContainer<TItem>
    {
        OrderedCollection<TItem> Collection { get; }
        string CollectionName { get; }
    }
}
