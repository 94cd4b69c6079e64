/*
 * Static file helper rooted at a platform-dependent persistent folder. A stack of folder names,
 * changed through Push and Pop, sets the current path that every save and load prefixes. Raw bytes
 * are stored as-is, while objects go through LitJson as UTF-8, optionally LZF compressed. A
 * missing or unparsable JSON file yields an object parsed from "{ }" instead of null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;

using LitJson;

public class LocalStorage
{
    /// <summary>
    /// Mirrors the folders appended to currentPath; Pop relies on both staying in step.
    /// </summary>
    private static List<string> folders = new List<string>();
    private static string currentPath = AssetbundleBaseURL;

    public static void ResetPath()
    {
        currentPath = AssetbundleBaseURL;
    }

    public static void Push(string folderName)
    {
        folders.Add(folderName);
        // Base "/data/" with Push("arc") becomes "/data/arc/".
        currentPath = currentPath + folderName + "/";
    }

    public static void Pop()
    {
        int index = folders.Count - 1;
        string tmp = folders[index];
        folders.RemoveAt(index);

        // Trims the folder name plus its slash. Pop on an empty stack throws, so calls must nest
        // and pair.
        currentPath = currentPath.Substring(0, currentPath.Length - (tmp.Length + 1));
    }

    public static string GetPath()
    {
        return currentPath;
    }

    public static void SaveBinary(string filename, byte[] dataToSave)
    {
        string fullPath = GetPath() + filename;

        using (FileStream file = new FileStream(fullPath, FileMode.Create))
        {
            using (BinaryWriter writer = new BinaryWriter(file))
            {
                // BinaryWriter writes the raw bytes with no length prefix, so ReadAllBytes in
                // LoadBinary returns the same array.
                writer.Write(dataToSave);
            }
        }
    }

    public static byte[] LoadBinary(string filename)
    {
        string fullPath = GetPath() + filename;

        if (File.Exists(fullPath))
        {
            byte[] toReturn = File.ReadAllBytes(fullPath);

            return toReturn;
        }
        return null;
    }

    public static T Load<T>(string filename)
    {
        return Load<T>(filename, false);
    }

    public static void Save<T>(string filename, T objToSave)
    {
        Save<T>(filename, objToSave, false);
	}

    /// <summary>
    /// Loading must use the same compress flag as saving, since the bytes carry no marker saying
    /// whether they were compressed.
    /// </summary>
    public static void Save<T>(string filename, T objToSave, bool compress)
    {
        string temp = JsonMapper.ToJson(objToSave);
        string fullPath = GetPath() + filename;

        if (File.Exists(fullPath))
            File.Delete(fullPath);

        using (FileStream file = new FileStream(fullPath, FileMode.Create))
        {
            using (BinaryWriter writer = new BinaryWriter(file))
            {
                byte[] dataToSave = Encoding.UTF8.GetBytes(temp);

                if (compress)
                {
                    dataToSave = CLZF2.Compress(dataToSave);
                }

                writer.Write(dataToSave);
            }
        }
    }

    public static T Load<T>(string filename, bool uncompress)
    {
        string fullPath = GetPath()+filename;

        if (File.Exists(fullPath))
        {
            byte[] memData = null;

            if (uncompress)
            {
                memData = CLZF2.Decompress(File.ReadAllBytes(fullPath));
            }
            else
            {
                memData = File.ReadAllBytes(fullPath);
            }

            string toReturn = Encoding.UTF8.GetString(memData, 0, memData.Length);

            try
            {
                T returnObject = JsonMapper.ToObject<T>(toReturn);
                return returnObject;
            }
            catch (Exception e)
            {
                IxnonexDebug.LogWarning("An error occured when trying to load: "+fullPath+
                    "\n"+e.ToString());
                // On a parse failure the error is logged and a default object is returned, so
                // callers cannot tell it apart from a missing file.
                return JsonMapper.ToObject<T>("{ }");
            }
        }
        else
        {
            return JsonMapper.ToObject<T>("{ }");
        }
    }

	//----Platform abstracted functions
	public static string AssetbundleBaseURL
	{
		get
		{
			if (Application.platform == RuntimePlatform.WindowsWebPlayer ||
			    Application.platform == RuntimePlatform.OSXWebPlayer)
			{
				return Application.persistentDataPath + "/";
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				return Application.persistentDataPath + "/";
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// On iPhone, drops the last 10 characters of the persistent data path and appends
				// /Library/Caches/.
				string cachePath = Application.persistentDataPath.Remove(Application.persistentDataPath.Length - 10) + "/Library/Caches/";
				return cachePath;
			}
			else
			{
				return Application.persistentDataPath + "/";
			}
		}
	}
}
