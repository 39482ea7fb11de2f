/*
 * Keeps INI settings in memory as key/value pairs grouped under bracketed header lines and writes
 * them back to the file they came from. Init must run first: it records the filename and loads any
 * existing file, and SaveIniFile later overwrites that same file. GetValue, SetValue and the
 * Values property read and change the in-memory data between those two calls, and every member
 * shares the same static dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// Handles INI files
    /// </summary>
    internal static class IniFile
    {
        /// <summary>
        /// Keys are unique across the whole file, not per category, so the same key under two
        /// headers keeps only one value.
        /// </summary>
        private static readonly Dictionary<string, string> dctValues = new Dictionary<string, string>();
        /// <summary>
        /// Maps each header line, brackets included, to its keys in read or insert order;
        /// SaveIniFile writes only keys listed here.
        /// </summary>
        private static readonly Dictionary<string, List<string>> dctCategories = new Dictionary<string, List<string>>();
        /// <summary>
        /// Set by Init and reused by SaveIniFile as the file to overwrite.
        /// </summary>
        private static string strFilename;
        /// <summary>
        /// Category that SetValue files brand-new keys under.
        /// </summary>
        private const string DEFAULT_CATEGORY = "[Misc]";

        /// <summary>
        /// Gets or sets all keys and values
        /// </summary>
        /// <value>Keys and values</value>
        public static Dictionary<string, string> Values
        {
            get
            {
                // Builds a new dictionary, so changes to the returned one do not reach the stored
                // values.
                return dctValues.Keys.ToDictionary(key => key, key => dctValues[key]);
            }
            set
            {
                // Merges only: stored keys missing from the assigned dictionary are kept, not
                // removed.
                foreach (string strKey in value.Keys)
                {
                    SetValue(strKey, value[strKey]);
                }
            }
        }

        /// <summary>
        /// Loads the INI file
        /// </summary>
        /// <param name="filename">INI filename</param>
        public static void Init(string filename)
        {
            try
            {
                // Stored before the existence check, so a later save creates the file when it does
                // not exist yet.
                strFilename = filename;
                FileInfo fileInfo = new FileInfo(filename);

                if (fileInfo.Exists)
                {
                    StreamReader streamReader = new StreamReader(filename);
                    string str_Line;
                    // Keys that appear before any header go under the empty category, which
                    // SaveIniFile writes as a blank header line.
                    string str_Category = "";
                    while ((str_Line = streamReader.ReadLine()) != null)
                    {
                        if (str_Line.StartsWith("["))
                        {
                            str_Category = str_Line;
                            if (!dctCategories.ContainsKey(str_Category))
                            {
                                dctCategories.Add(str_Category, new List<string>());
                            }

                        }
                        else
                        {
                            // Splits on the first '=' only, so "a=b=c" gives key "a" and value
                            // "b=c"; lines with no '=', such as blank lines, are dropped.
                            string[] strings = str_Line.Split(new[] { '=' }, 2);
                            if (strings.Length == 2)
                            {
                                // The first occurrence of a key wins; later duplicates, even under
                                // other headers, are ignored, and a second Init merges without
                                // overwriting.
                                if (!dctValues.ContainsKey(strings[0].Trim()))
                                {
                                    dctValues.Add(strings[0].Trim(), strings[1].Trim());
                                    if (!dctCategories.ContainsKey(str_Category))
                                    {
                                        dctCategories.Add(str_Category, new List<string>());
                                    }
                                    dctCategories[str_Category].Add(strings[0].Trim());
                                }
                            }
                        }
                    }
                    streamReader.Close();
                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception);
            }

        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defvalue">The defvalue.</param>
        /// <returns></returns>
        public static string GetValue(string key, string defvalue)
        {
            try
            {
                // A null key makes ContainsKey throw; the catch logs it and the method falls
                // through to defvalue.
                if (dctValues.ContainsKey(key))
                {
                    return dctValues[key];
                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception);
            }
            return defvalue;
        }

        /// <summary>
        /// Set a key value
        /// </summary>
        /// <param name="key">Key to set</param>
        /// <param name="value">Value to assign</param>
        public static void SetValue(string key, string value)
        {
            if (dctValues.ContainsKey(key))
            {
                dctValues[key] = value;
            }
            else
            {
                // Only new keys are filed here; an updated key stays under the category it was
                // read from.
                dctValues.Add(key, value);
                if (dctCategories.ContainsKey(DEFAULT_CATEGORY))
                {
                    dctCategories[DEFAULT_CATEGORY].Add(key);
                }
                else
                {
                    dctCategories.Add(DEFAULT_CATEGORY, new List<string> { key });
                }
            }
        }

        public static void SaveIniFile()
        {
            StreamWriter streamWriter = null;
            try
            {
                // If Init was never called the filename is null, the constructor throws, the error
                // is logged and nothing is written.
                streamWriter = new StreamWriter(strFilename, false);
                foreach (string category in dctCategories.Keys)
                {
                    streamWriter.WriteLine(category);
                    // Keys whose value is null or empty are not written, so they are gone after
                    // the next Init.
                    foreach (string key in dctCategories[category].Where(key => !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(dctValues[key])))
                    {
                        streamWriter.WriteLine(key + "=" + dctValues[key]);
                    }
                    streamWriter.WriteLine();
                }
            }
            catch (Exception exception)
            {
                RILCommonDebug.ErrorLog(exception);
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
        }
    }
}
