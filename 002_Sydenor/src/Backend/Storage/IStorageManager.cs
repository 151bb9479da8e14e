/*
 * Stores strings by key under the Dir directory. FindNewKey builds candidate keys from integers
 * through the given formatter. GetSubKeys searches leaves unless told otherwise.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Storage
{
    public interface IStorageManager
    {
        string Dir { get; }

        string LoadString(string key);
        void SaveString(string key, string str);
        void MoveError(string key);

        void Delete(string key);
        void DeleteAll(string key);

        int FindNewKey(Func<int, string> format);

        IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true);
    }
}
