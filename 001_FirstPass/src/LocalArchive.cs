/*
 * Stores binary blobs per user name inside one folder under the LocalStorage path. Files get
 * numeric names, and a JSON table of contents, archive.jsn, maps each user name to its file and
 * its timestamps. Open loads or creates the folder. Store, Read and Remove rewrite the table after
 * every change, and Purge drops entries idle for three days.
 */
using System;
using System.Collections.Generic;

using System.IO;

using LitJson;

public class LocalArchive
{
    /// <summary>
    /// Keyed by user name; each entry's fileSystemName must be unique within the folder.
    /// </summary>
    public Dictionary<string, Entry> toc = new Dictionary<string, Entry>();
    string name = String.Empty;

    public class Entry
    {
        public string userName = String.Empty;
        public string fileSystemName;
        /// <summary>
        /// UTC ticks; Purge compares against this value.
        /// </summary>
        public long lastAccessed;
        public long createdOn;
    }

    /// <summary>
    /// Paths are built from LocalStorage's current path, so this depends on its Push state at call
    /// time. Any exception is logged and null is returned.
    /// </summary>
    public static LocalArchive Open(string archiveName)
    {
        //Open or create the archive
        try
        {
            LocalArchive toReturn = new LocalArchive();
            toReturn.name = archiveName;

            string tocName = LocalStorage.GetPath() + archiveName + "/archive.jsn";
            if (File.Exists(tocName))
            {
                //Collect TOD
                toReturn.toc = LocalStorage.Load<Dictionary<string, Entry>>(archiveName + "/archive.jsn");
            }
            else
            {
                string directoryName = LocalStorage.GetPath() + archiveName;
                Directory.CreateDirectory(directoryName); //If it doesnt exist it will create it
            }
            return toReturn;
        }
        catch (Exception e)
        {
            IxnonexDebug.LogError(e.ToString());
        }
        return null;
    }


    /// <summary>
    /// Returns the smallest positive number not yet used as a file name: with files 1, 2 and 4 it
    /// returns "3". Each candidate rescans every entry.
    /// </summary>
    public string GetAvailableFileSystemName()
    {
        int value = 0;
        do
        {
            value += 1;
            string name = value.ToString();

            bool inUse = false;
            foreach (Entry e in toc.Values)
            {
                if (e.fileSystemName == name)
                {
                    inUse = true;
                    break;
                }
            }

            if (!inUse)
                return name;
        } while (true);
    }

    //-----Public methods
    public void Store(string userName, byte[] data)
    {
        // GetEntry logs an error for any unknown name, so the first Store for a name also logs
        // one.
        Entry entry = GetEntry(userName);
        if (entry == null)
        {
            //New entry
            entry = new Entry();
            entry.fileSystemName = GetAvailableFileSystemName();
            entry.userName = userName;
            entry.createdOn = DateTime.UtcNow.Ticks;
            entry.lastAccessed = entry.createdOn;
            toc.Add(userName, entry);
        }
        else
        {
            //Update entry
            entry.lastAccessed = DateTime.UtcNow.Ticks;
        }

        //Save file
        LocalStorage.Push(name);
        LocalStorage.SaveBinary(entry.fileSystemName, data);
        LocalStorage.Pop();
        //Update TOC
        SaveTOC();
    }

    public void Remove(string userName)
    {
        //Is there data?
        Entry entry = GetEntry(userName);
        if (entry != null)
        {
            File.Delete(LocalStorage.GetPath() + name + "/" + entry.fileSystemName);
            toc.Remove(userName);
            //Save TOC
            SaveTOC();
        }
    }

    public void Purge()
    {
        //Remove all entries older than 3 days
        DateTime dt = DateTime.UtcNow;
        dt = dt.AddDays(-3);

        // Entries last read or written before now minus three days are removed.
        long maxtime = dt.Ticks;
        // Names are collected first because Remove changes toc, and changing a dictionary while
        // enumerating it throws.
        List<string> toremove = new List<string>();
        foreach (Entry e in toc.Values)
        {
            if (e.lastAccessed < maxtime)
            {
                toremove.Add(e.userName);
            }
        }
        //Remove items
        foreach (string s in toremove)
        {
            Remove(s);
        }
    }

    //---Read Txt
    public byte[] Read(string userName)
    {
        // Null when the name is unknown or its file is missing.
        byte[] toReturn = null;

        Entry entry = GetEntry(userName);
        if (entry != null)
        {
            LocalStorage.Push(name);
            toReturn = LocalStorage.LoadBinary(entry.fileSystemName);
            LocalStorage.Pop();
            // Reading refreshes lastAccessed, so Purge treats a read entry as active.
            entry.lastAccessed = DateTime.UtcNow.Ticks;
            //Update TOC
            SaveTOC();
        }
        return toReturn;
    }

    private Entry GetEntry(string userName)
    {
        if (toc.ContainsKey(userName))
        {
            return toc[userName];
        }
        else
        {
            IxnonexDebug.LogError("Failed to get entry for key " + userName);
            return null;
        }
    }

    private void SaveTOC()
    {
        //Update TOC
        string tocName = LocalStorage.GetPath() + name + "/archive.jsn";

        // The whole table is rewritten as JSON on every call.
        File.WriteAllText(tocName, JsonMapper.ToJson(toc));
    }

    public void Close()
    {
        SaveTOC();
    }
}
