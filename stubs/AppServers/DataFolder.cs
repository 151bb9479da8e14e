// Part of the server stand-in (see Program.cs): its data folder, read on each request, and the writes of this run,
// kept in memory only, so every start begins from the folder as shipped.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Sydenor.AppServers
{
    public sealed class Account
    {
        public string FirebaseUid { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public sealed class DataFolder
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        // Written answers by "account|path"; null stands for a deleted answer.
        private readonly ConcurrentDictionary<string, string> written = new ConcurrentDictionary<string, string>();

        public DataFolder(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public string Root { get; }

        /// <summary>
        /// The accounts: one folder a user under accounts/, named by the user's id, with the email and password in
        /// account.json beside the answers that are the user's own.
        /// </summary>
        public IEnumerable<Account> Accounts() =>
            Directory.EnumerateDirectories(Path.Combine(Root, "accounts")).Select(dir =>
            {
                var account = JsonSerializer.Deserialize<Account>(System.IO.File.ReadAllText(Path.Combine(dir, "account.json")), Options);
                account.FirebaseUid = Path.GetFileName(dir);
                return account;
            });

        /// <summary>
        /// The full name of a file of the folder, or null when there is none (or the name leaves the folder).
        /// </summary>
        public string File(string relative)
        {
            var full = Path.GetFullPath(Path.Combine(Root, relative.TrimStart('/')));
            return full.StartsWith(Root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && System.IO.File.Exists(full) ? full : null;
        }

        public JsonDocument Json(string relative) => JsonDocument.Parse(System.IO.File.ReadAllText(File(relative)));

        public string Text(string relative)
        {
            var file = File(relative);
            return file == null ? null : System.IO.File.ReadAllText(file);
        }

        /// <summary>
        /// The texts of the JSON files below a folder of the data folder (none when it is missing).
        /// </summary>
        public IEnumerable<string> Texts(string folder)
        {
            var full = Path.Combine(Root, folder);
            return Directory.Exists(full) ? Directory.EnumerateFiles(full, "*.json", SearchOption.AllDirectories).Select(System.IO.File.ReadAllText) : Enumerable.Empty<string>();
        }

        public bool TryGetWritten(string account, string path, out string json) => written.TryGetValue(account + "|" + path, out json);

        public void Write(string account, string path, string json) => written[account + "|" + path] = json;

        /// <summary>
        /// The names written this run for an account right below a folder (prefix "workouts/": "9001").
        /// </summary>
        public IEnumerable<string> WrittenPaths(string account, string prefix) =>
            written.Keys.Where(k => k.StartsWith(account + "|" + prefix, StringComparison.Ordinal))
                .Select(k => k.Substring(account.Length + 1 + prefix.Length)).Where(k => !k.Contains('/'));
    }
}
