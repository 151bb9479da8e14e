/*
 * Persistence contract for activity records keyed by Guid: load one or every record of a given
 * type, save, delete one, or remove all.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Activity
{
    public interface IActivityDao
    {
        T Load<T>(Guid localId) where T : class, IActivityData;

        void Save(IActivityData activity);

        List<T> LoadAll<T>() where T : class, IActivityData;

        void Delete(Guid id);

        void RemoveAll();
    }
}
