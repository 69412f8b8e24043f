/*
 * Saves ReaderItem objects and lists to XML files in the application's isolated storage and reads
 * them back, all under one fixed directory. The four typed wrappers build a file name by prefixing
 * the caller's setting name to a fixed file name. They then delegate to the generic save and load
 * methods, which go through SerializationHelper. Both generic methods swallow every exception: a
 * failed save leaves no sign, and a failed load returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Bridezo.Google;
using Bridezo.Google.Reader;
using System.IO.IsolatedStorage;
using System.IO;
namespace BestGoogleReader
{
    public class PhoneSettings
    {
        //系统文件目录  
        const string SettingsDir = "settingsDir";
        //系统配置文件  
        const string SettingsFile = "settings.xml";

        /// <summary>  
        /// 设置ReaderItem信息  
        /// </summary> 
        public static void SetReaderItemSettings(ReaderItem data, string settingname)
        {
            // For example, settingname "starred" writes to settingsDir/starredsettings.xml. Get
            // must be given the same name to find the file.
            SaveSettingToFile<ReaderItem>(SettingsDir, settingname+SettingsFile, data);
        }

        /// <summary>  
        /// 读取ReaderItem设置  
        /// </summary>  
        public static ReaderItem GetReaderItemSettings(string settingname)
        {
            return RetrieveSettingFromFile<ReaderItem>(SettingsDir, settingname + SettingsFile);
        }

        /// <summary>  
        /// 设置ReaderItemList信息  
        /// </summary> 
        public static void SetReaderItemListSettings(List<ReaderItem> data, string settingname)
        {
            SaveSettingToFile<List<ReaderItem>>(SettingsDir, settingname + SettingsFile, data);
        }

        /// <summary>  
        /// 读取ReaderItemList设置  
        /// </summary>  
        public static List<ReaderItem> GetReaderItemListSettings(string settingname)
        {
            return RetrieveSettingFromFile<List<ReaderItem>>(SettingsDir, settingname + SettingsFile);
        }
        /// <summary>  
        /// 读取文件系统系统设置  
        /// </summary>  
        public static T RetrieveSettingFromFile<T>(string dir, string file) where T : class
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            // If no save has ever run, the directory is absent and the method returns null without
            // opening anything.
            if (store.DirectoryExists(dir))
            {
                try
                {
                    using (IsolatedStorageFileStream settingsFileStream =
                        new IsolatedStorageFileStream(System.IO.Path.Combine(dir, file), FileMode.Open, store))
                    {
                        // A missing file, unreadable XML or a type mismatch throws inside this try
                        // and ends as a null result.
                        return SerializationHelper.DeserializeData<T>(settingsFileStream);
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>  
        /// 保存文件系统系统设置  
        /// </summary>  
        public static void SaveSettingToFile<T>(string dir, string file, T data)
        {
            var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
            // The directory is created first so the file stream below can be opened inside it.
            if (!store.DirectoryExists(dir))
            {
                store.CreateDirectory(dir);
            }

            try
            {
                string settingsFilePath = System.IO.Path.Combine(dir, file);
                // The old file is deleted because FileMode.CreateNew throws when the file already
                // exists.
                if (store.FileExists(settingsFilePath))
                {
                    store.DeleteFile(settingsFilePath);
                }
                using (IsolatedStorageFileStream settingsFileStream =
                        new IsolatedStorageFileStream(settingsFilePath, FileMode.CreateNew, FileAccess.ReadWrite, store))
                {
                    // The string SerializeData returns is ignored; only the bytes written to the
                    // stream matter.
                    SerializationHelper.SerializeData<T>(data, settingsFileStream);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
