/*
 * Defines what a persistent store offers: saving, loading, checking, deleting and listing items by
 * Guid primary key, export to and import from directories, saved-notifications and lazy-save
 * registration. It also defines items that expose their store and a save action.
 */
using System;
using System.Collections.Generic;
using Jallador.Runtime;

namespace Jallador.Store
{
    public interface IPersistentInstance : IPrimaryKey, IForeignKeys
    {
        Action<PersistentInstance> SaveAction { get; set; }

        IPersistentStore Store { get; }

        void OnStoreSet();
    }

    public interface IPersistentStore
    {
        void Save(PersistentInstance item);

        PersistentInstance Load(Type type, Guid primaryKey);

        PersistentInstance Load(Guid primaryKey);

        Boolean Exists(Type type, Guid primaryKey);

        void Delete(Type type, Guid primaryKey);

        IEnumerable<Guid> ListPrimaryKeys(Type type);

        void Export(Type type, Guid primaryKey, string targetDirName);

        void Import(string sourceDirName);


        IEnumerable<Type> Types { get; }

        IDisposable SubscribeOnSaved<T>(Action<PrimaryKey> callback);

        IDisposable SubscripeTypeForLazySave(Type type);

        void PerformLazySave();
    }
}
