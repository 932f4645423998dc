/*
 * Binary-serializes objects to files named directly under Application.dataPath and reads them
 * back; loading a missing file gives null.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class DataFile
{
    #region Clear Directory
    /// <summary>
    /// Deletes only the files at the top level of Application.dataPath; subfolders and their
    /// contents are left in place.
    /// </summary>
    public static void ClearDirectory()
    {
        string[] files = Directory.GetFiles(Application.dataPath);
        foreach (string folderName in files)
        {
            File.Delete(folderName);
        }
    }
    #endregion Clear Directory

    #region Save
    public static void Save(object data, string name) // Saves the the data to your disk
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(Application.dataPath + "/" + name, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        bf.Serialize(file, data);
        file.Close();
    }
    #endregion Save

    #region Load
    /// <summary>
    /// A missing file gives null, which casts fine for reference types but throws
    /// NullReferenceException when T is a value type.
    /// </summary>
    public static T Load<T>(string name) // Loads the data from your disk
    {
        return (T)Load(name);
    }

    public static object Load(string name) // Loads the data from your disk
    {
        string path = Application.dataPath + "/" + name;

        if (File.Exists(path))
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                return bf.Deserialize(file);
            }
        }
        else
        {
            return null;
        }
    }
    #endregion Load
}
