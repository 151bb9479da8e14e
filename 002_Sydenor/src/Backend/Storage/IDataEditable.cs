/*
 * Save takes an action on the data, while SaveIf takes a function that returns a bool.
 */
using System;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Storage
{
    public interface IDataEditable<T>
    {
        void Save(Action<T> dataActions);
        void SaveIf(Func<T, bool> dataActionsFunc);
    }
}
