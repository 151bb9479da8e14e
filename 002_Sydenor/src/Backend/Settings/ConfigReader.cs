/*
 * Collects key=value settings into one shared dictionary, from a disk file, from a Unity text
 * resource that can be decrypted first, or from a string. Every source goes through the same line
 * parser, so a later parse overwrites keys set by an earlier one. Failures are logged and never
 * thrown to the caller. GetValue then reads the merged result, and Clear drops all of it.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Security;
using UnityEngine;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.Settings
{
    public class ConfigReader
    {
        /// <summary>
        /// StringDictionary lowercases its keys, so "Host" and "host" are one entry. A null key
        /// passed to GetValue throws.
        /// </summary>
        private readonly StringDictionary values = new StringDictionary();
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private static bool Debug => Log.IsDebugEnabled;
            
        public void ParseFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var fi = new FileInfo(filePath);
            
            if (!fi.Exists)
            {
                return;
            }

            try
            {
                // With debug logging on, the file is read a second time just to log its whole
                // content.
                if (Debug)
                {
                    Log.Debug("Custom config file {FilePath}: {FileContent}", filePath, File.ReadAllText(filePath));
                }

                using var reader = new StreamReader(filePath, Encoding.UTF8);
                
                Parse(reader, filePath);
            }
            catch (Exception e)
            {
                // Lines parsed before an error stay in the dictionary.
                Log.Error(e, "Error opening file: {FilePath}", filePath);
            }
        }
        
        public void ParseResourceFile(string filePath, string context, bool decrypt = false)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            try
            {
                // A missing resource gives null here, and the blank check below then returns
                // without logging anything.
                var content = Resources.Load<TextAsset>(filePath)?.text;

                if (string.IsNullOrWhiteSpace(content))
                {
                    return;
                }
                
                if (decrypt)
                {
                    // Decryption happens before parsing, and when it is on the log shows a
                    // placeholder instead of the content.
                    content = SimpleCryptor.DecryptAscii(content);
                }

                if (Debug)
                {
                    Log.Debug("Custom resources config file {FilePath}:{Content}", filePath, decrypt ? "<encrypted>" : content);
                }

                ParseString(content, context);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error opening file from resources: {FilePath}", filePath);
            }
        }

        public void ParseString(string str, string context)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return;
            }

            using TextReader reader = new StringReader(str);
            
            Parse(reader, context);
        }

        private void Parse(TextReader reader, string context)
        {
            try
            {
                int lineNumber = 0;
                
                while (reader.ReadLine() is { } line)
                {
                    lineNumber++;
             
                    // Only a line whose first character is ; or # counts as a comment, so "  ;x"
                    // is still parsed.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith(";") || line.StartsWith("#") )
                    {
                        continue;
                    }

                    // The split is at the first '=', so "url=a=b" gives key "url" and value "a=b".
                    // A sep of -1 (no '=') or 0 (the line starts with '=') skips the line.
                    var sep = line.IndexOf("=", StringComparison.Ordinal);

                    if (sep <= 0)
                    {
                        Log.Warn("config line has no = char, file: {Context} : {LineNumber}", context, lineNumber);
                        continue;
                    }

                    var key = line.Substring(0, sep).Trim();

                    // A key made only of spaces, as in "  =x", becomes empty once trimmed and is
                    // skipped.
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        Log.Warn("config line has empty key, file: {Context} : {LineNumber}", context, lineNumber);
                        continue;
                    }

                    var value = line.Substring(sep + 1).Trim();

                    // When a key repeats, the last line wins. "a=" stores an empty string, which
                    // GetValue returns instead of the default.
                    values[key] = value;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error parsing file: {Context} ",  context);
            }
        }
        
        public string GetValue(string key, string defaultValue = null)
        {
            if (!values.ContainsKey(key))
            {
                return defaultValue;
            }

            return values[key];
        }
        
        public void Clear()
        {
            values.Clear();
        }
    }
}
