/*
 * Provides stream-based text file reading and writing, a one-element XML write, and a recursive
 * walk that measures destination path lengths before a copy. Whole-file read and overwrite show
 * any exception to the user as an error message and return normally, whereas appending lets
 * exceptions reach the caller. Every helper that opens a stream closes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace RalroTra.Utilities
    {
    public abstract class FileUtils
        {
        /// <summary>
        /// Opens with append set to false, so existing content is replaced and a missing file is
        /// created; one line is written per item, and an exception is shown to the user and not
        /// rethrown.
        /// </summary>
        public static void OverwriteFileWithEnumerable(
              string fullPath
            , IEnumerable<string> newRawResults
            )
            {
            StreamWriter writer = null;
            try
                {
                writer = new StreamWriter(fullPath, false);

                foreach (var line in newRawResults)
                    {
                    writer.WriteLine(line);
                    }
                }
            catch (Exception exc)
                {
                UserMsg.Tell(exc.ToString(), UserMsg.EMsgType.Error);
                }
            finally
                {
                if (writer != null)
                    {
                    writer.Close();
                    }
                }
            }

        /// <summary>
        /// Returns the lines read so far: an empty list if the file could not be opened, or a
        /// partial list if reading failed part way.
        /// </summary>
        public static List<string> ReadFileIntoList(
            string fullPath
            )
            {
            List<string> list = new List<string>();
            StreamReader reader = null;
            try
                {
                reader = new StreamReader(fullPath);
                while (!reader.EndOfStream)
                    {
                    list.Add(reader.ReadLine());
                    }
                }
            catch (Exception exc)
                {
                UserMsg.Tell(exc.ToString(), UserMsg.EMsgType.Error);
                }
            finally
                {
                if (reader != null)
                    {
                    reader.Close();
                    }
                }
            return list;
            }

        /// <summary>
        /// Opens in append mode, creating the file if needed; with no catch here, errors go to the
        /// caller, but the writer is still closed.
        /// </summary>
        public static void AppendLineToFile(string line, string fullPath)
            {
            StreamWriter writer = null;
            try
                {
                writer = new StreamWriter(fullPath, true);
                writer.WriteLine(line);
                }
            finally
                {
                if (writer != null)
                    {
                    writer.Close();
                    }
                }
            }

        /// <summary>
        /// Writes elementName with elementValue as its text content; the writer escapes markup
        /// characters in the value.
        /// </summary>
        public static void WriteXmlElement(XmlWriter writer, string elementName, string elementValue)
            {
            writer.WriteStartElement(elementName);
            writer.WriteString(elementValue);
            writer.WriteEndElement();
            }

        /// <summary>
        /// Returns the length of the longest file path that copying sourcePath into targetPath
        /// would create, recursing into each subfolder with its matching target subfolder; folders
        /// themselves are not measured, and a missing or empty source gives 0. For example, with
        /// a.txt and sub\b.txt under the source and target C:\T, the candidates are C:\T\a.txt (10)
        /// and C:\T\sub\b.txt (14), so 14 is returned.
        /// </summary>
        public static int GetLongestCopiedFileFullPath(string sourcePath, string targetPath)
            {
            int longestWithLocation = 0;

            if (!Directory.Exists(sourcePath))
                {
                return longestWithLocation;
                }

            string[] strArray = Directory.GetFileSystemEntries(sourcePath);
            foreach (string str in strArray)
                {
                if (Directory.Exists(str))
                    {
                    string destinationDir = Path.GetFileName(str);
                    string fullDestDir = Path.Combine(targetPath, destinationDir);
                    int otherLongest = GetLongestCopiedFileFullPath(str, fullDestDir);
                    longestWithLocation = Math.Max(longestWithLocation, otherLongest);
                    }
                else
                    {
                    string fileName = Path.GetFileName(str);
                    string destFile = Path.Combine(targetPath, fileName);
                    int length = destFile.Length;
                    longestWithLocation = Math.Max(longestWithLocation, length);
                    }
                }
            return longestWithLocation;
            }
        }
    }
