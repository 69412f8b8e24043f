/*
 * Stores Reader articles offline in isolated storage, under a folder named by settings["UserName"]
 * with one subfolder per escaped tag, and reshapes their HTML for display. WriteXmlToIsoStorage
 * escapes an item's text, serializes it to a file named by publish time and title, and then puts
 * the object back. ReadItemIsoStorage and ReadIsoStorage read such files and undo the escaping.
 * SaveXmlToIsoStorage drives offline saving: it cleans the title, points image tags in the summary
 * at a per-article folder, writes the XML, and returns each picture URL with the local path it
 * maps to. The regex helpers reshape article HTML, and GetDeviceInfo builds a one-line device
 * description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Phone.Info;
using Bridezo.Google.Reader;
using System.Text.RegularExpressions;
using System.Text;


namespace BestGoogleReader
{
    public static class FileHelper
    {
        /// <summary>
        /// Almost every path built here starts with settings["UserName"], so that key must be set
        /// before these methods run.
        /// </summary>
        static IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        public static void WriteDirectory(string directoryName)
        {
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // DirectoryExists gets a leading backslash and CreateDirectory does not, but both
                // paths are taken from the store root, so they name the same folder.
                if (!isFile.DirectoryExists("\\" + settings["UserName"]))
                {
                    isFile.CreateDirectory((string)settings["UserName"]);
                }
                // The tag is escaped so that it is legal as a folder name and GetDirectories can
                // restore it. For example, "a/b" becomes "a&#47;b".
                directoryName = HttpFilenameReplace(directoryName, false);
                if (!isFile.DirectoryExists("\\" + settings["UserName"] + "\\" + directoryName))
                {
                    isFile.CreateDirectory("\\" + settings["UserName"] + "\\" + directoryName);

                }
            }
        }
        /// <summary>
        /// Each replacement token contains none of the four escaped characters, so escaping an
        /// already escaped name changes nothing. WriteXmlToIsoStorage depends on this, because it
        /// escapes the tag and then passes it to WriteDirectory, which escapes it again.
        /// </summary>
        public static string HttpFilenameReplace(string str, bool IsRestore)
        {//&#58; : &#47; /
            StringBuilder sb = new StringBuilder(str);
            if (IsRestore)
            {
                sb = sb.Replace("&#47;", "/");
                sb = sb.Replace("&#58;", ":");
                sb = sb.Replace("&brkbar;", "|");
                sb = sb.Replace("&iexcl;", "?");

            }
            else
            {
                sb = sb.Replace("/", "&#47;");
                sb = sb.Replace(":", "&#58;");
                sb = sb.Replace("|", "&brkbar;");
                sb = sb.Replace("?", "&iexcl;");

            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds UserName\SecondDirectoryName\directoryName one level at a time and creates only
        /// the levels that are missing. Unlike the one-argument overload, it escapes neither name,
        /// so callers pass names that are already legal.
        /// </summary>
        public static void WriteDirectory(string SecondDirectoryName, string directoryName)
        {
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isFile.DirectoryExists("\\" + settings["UserName"]))
                {
                    isFile.CreateDirectory((string)settings["UserName"]);
                }
                if (!isFile.DirectoryExists("\\" + settings["UserName"] + "\\" + SecondDirectoryName))
                {
                    isFile.CreateDirectory("\\" + settings["UserName"] + "\\" + SecondDirectoryName);
                }
                if (!isFile.DirectoryExists("\\" + settings["UserName"] + "\\" + SecondDirectoryName + "\\" + directoryName))
                {
                    isFile.CreateDirectory("\\" + settings["UserName"] + "\\" + SecondDirectoryName + "\\" + directoryName);

                }
            }
        }

        public static void WriteDirectories(List<string> tags)
        {
            foreach (string tagstr in tags)
            {
                WriteDirectory(tagstr);
            }
        }

        /// <summary>
        /// Saves the item under its first tag only, so Tags must not be empty. Items whose summary
        /// holds picture URLs, or whose pictures were saved locally (hasLocalPic), get ".jpg.xml",
        /// which ReadIsoStorage uses when count is -1. Returns false on any write or serialize error.
        /// </summary>
        public static bool WriteXmlToIsoStorage(ReaderItem readeritem, bool hasLocalPic = false)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            // The tag is escaped here so that the file path below names the same folder that
            // WriteDirectory creates.
            string directoryName = HttpFilenameReplace(readeritem.Tags[0], false);
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                WriteDirectory(directoryName);
                //在用户名下的标签名 下创建一个 名为文章发布日期+文章标题.xml 的XML文件
                string filename = readeritem.PublishDate.ToFileTime().ToString() + readeritem.Title + ".xml";

                string[] URLArr = GetPicUrl(readeritem.Summary);
                if (hasLocalPic || (URLArr != null && URLArr.Length > 0))
                {
                    filename = readeritem.PublishDate.ToFileTime().ToString() + readeritem.Title + ".jpg.xml";
                }
                try
                {
                    // An existing file is truncated and a missing one is created. Saving the same
                    // article again therefore replaces its contents rather than adding a copy.
                    using (IsolatedStorageFileStream fs = isFile.OpenFile(Path.Combine((string)settings["UserName"], directoryName) + "\\" + filename, isFile.FileExists(Path.Combine((string)settings["UserName"], directoryName) + "\\" + filename) ? FileMode.Truncate : FileMode.CreateNew))
                    {
                        //清除字符串中的特殊字符
                        readeritemClear(readeritem, false);
                        XmlSerializer xs = new XmlSerializer(typeof(ReaderItem));
                        using (XmlWriter xw = XmlWriter.Create(fs, writerSettings))
                        {
                            xs.Serialize(xw, readeritem);
                        }
                        // XmlSerializer escapes the text again, so the file holds it escaped
                        // twice. ReadItemIsoStorage applies the restore step after deserializing.
                        // This call puts the caller's object back.
                        readeritemClear(readeritem, true);
                        return true;
                    }
                }
                catch (Exception eh)
                {
                    // DumpException writes only to the console, so callers see the failure only as
                    // the false return value.
                    DumpException(eh);
                    return false;
                }
            }
        }
        /// <summary>
        /// Copies responseStream into picLocalpath in 1024-byte blocks until the bytes read reach
        /// responseStream.Length. The source stream must therefore report its length. Any file
        /// already at that path is deleted first.
        /// </summary>
        public static bool WritePicToIsoStorage(Stream responseStream, string picLocalpath)
        {
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isFile.FileExists(picLocalpath))
                {
                    isFile.DeleteFile(picLocalpath);
                }
                using (IsolatedStorageFileStream fileStream = isFile.OpenFile(picLocalpath, FileMode.Create))
                {
                    using (BinaryWriter bw = new BinaryWriter(fileStream))
                    {
                        long length = responseStream.Length;
                        byte[] buff = new byte[1024];
                        int dwSize = 0;
                        using (BinaryReader br = new BinaryReader(responseStream))
                        {
                            while (dwSize < length)
                            {
                                int iRead = br.Read(buff, 0, buff.Length);
                                dwSize += iRead;
                                bw.Write(buff, 0, iRead);
                            }
                            return true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Create replaces default.html, so each article shown overwrites the one before.
        /// tagname is used as given.
        /// </summary>
        public static bool WriteHtmlFromReaderItem(string htmlstr, string tagname)
        {
            IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication();
            string filename = Path.Combine((string)settings["UserName"], tagname) + "\\default.html";
            try
            {
                using (StreamWriter sw = new StreamWriter(new IsolatedStorageFileStream(filename, FileMode.Create, FileAccess.Write, isFile)))
                {
                    sw.WriteLine(htmlstr);
                    sw.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                isFile.Dispose();
            }
        }
        /// <summary>
        /// Loads picUri as an application resource, decodes it, and saves it again as a JPEG at its
        /// own size and quality 100, under UserName\tagname\picUri. Any exception gives false, and
        /// the store handle is disposed in every case.
        /// </summary>
        public static bool WriteLocalPicToIsoStorage(string picUri, string tagname)
        {
            IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication();
            string filename = Path.Combine((string)settings["UserName"], tagname) + "\\" + picUri;
            // Open the file.
            try
            {
                if (isFile.FileExists(filename))
                {
                    isFile.DeleteFile(filename);
                }
                using (IsolatedStorageFileStream output = isFile.CreateFile(filename))
                {
                    Uri uri = new Uri("/BestGoogleReader;component/" + picUri, UriKind.RelativeOrAbsolute);
                    System.Windows.Resources.StreamResourceInfo sri = System.Windows.Application.GetResourceStream(uri);
                    using (sri.Stream)
                    {
                        // Get the image
                        var bi = new BitmapImage();
                        bi.SetSource(sri.Stream);
                        var wb = new WriteableBitmap(bi);
                        wb.SaveJpeg(output, wb.PixelWidth, wb.PixelHeight, 0, 100);
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                isFile.Dispose();
            }
        }

        /// <summary>
        /// The path is used as given, relative to the store root, with no UserName prefix added.
        /// </summary>
        public static void DeleteFile(string filename)
        {
            //删除已经存在的文件
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                isFile.DeleteFile(filename);
            }
        }
        public static void DeleteDirectory(string directoryname)
        {
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // IsolatedStorageFile.DeleteDirectory only removes an empty directory, so the
                // files inside must be deleted first.
                isFile.DeleteDirectory(directoryname);
            }
        }

        public static void ClearIsoStorage()
        {
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Remove deletes the whole store for this application, including every user's
                // folders and articles.
                isFile.Remove();
            }
        }

        /// <summary>
        /// Drops the characters that are not allowed in file names and turns line breaks into
        /// spaces, so that a title can serve as a single folder name. For example, "a/b:c\nd"
        /// becomes "abc d".
        /// </summary>
        public static string filenameClear(string filename)
        {
            StringBuilder sb = new StringBuilder(filename);
            sb = sb.Replace("\\", "");
            sb = sb.Replace("/", "");
            sb = sb.Replace(":", "");
            sb = sb.Replace("|", "");
            sb = sb.Replace("*", "");
            sb = sb.Replace("?", "");
            sb = sb.Replace("<", "");
            sb = sb.Replace(">", "");
            sb = sb.Replace("\"", "");
            sb = sb.Replace('\n', ' ');
            sb = sb.Replace('\r', ' ');
            return sb.ToString();
        }

        /// <summary>
        /// "&amp;" is escaped first, so the "&amp;" inside the tokens added later is not escaped
        /// again, and restored last, so a restored "&" does not start another entity. For example,
        /// "&lt;a&amp;b&gt;" becomes "&amp;lt;a&amp;amp;b&amp;gt;". A null str gives an empty string.
        /// </summary>
        public static string strclear(string str, bool IsRestore)
        {
            StringBuilder sb = new StringBuilder(str);
            if (IsRestore)
            {
                sb = sb.Replace("&lt;", "<");
                sb = sb.Replace("&gt;", ">");
                sb = sb.Replace("&apos;", "'");
                sb = sb.Replace("&quot;", "\"");
                sb = sb.Replace("&amp;", "&");
            }
            else
            {
                sb = sb.Replace("&", "&amp;");
                sb = sb.Replace("<", "&lt;");
                sb = sb.Replace(">", "&gt;");
                sb = sb.Replace("'", "&apos;");
                sb = sb.Replace("\"", "&quot;");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Escapes or restores Title, Author and Summary in place and returns the same object.
        /// Other fields, such as Feed.Title, are not touched.
        /// </summary>
        public static ReaderItem readeritemClear(ReaderItem ri, bool IsRestore)
        {
            ri.Title = strclear(ri.Title, IsRestore);
            ri.Author = strclear(ri.Author, IsRestore);
            ri.Summary = strclear(ri.Summary, IsRestore);
            return ri;
        }

        /// <summary>
        /// Prints the exception and at most one level of inner exception. Deeper inner exceptions
        /// are not printed.
        /// </summary>
        public static void DumpException(Exception ex)
        {
            Console.WriteLine("--------- Outer Exception Data ---------");
            WriteExceptionInfo(ex);
            ex = ex.InnerException;
            if (ex != null) //Do we have an inner exception?
            {
                Console.WriteLine("--------- Inner Exception Data ---------");
                WriteExceptionInfo(ex);
                ex = ex.InnerException;
            }
        }
        public static void WriteExceptionInfo(Exception ex)
        {
            Console.WriteLine("Message: {0}", ex.Message); //Get a string representation of the curr exception
            Console.WriteLine("Exception Type: {0}", ex.GetType().FullName); //Get the full type name
            Console.WriteLine("StrackTrace: {0}", ex.StackTrace); //Get a stack trace for 
        }
        public static ReaderItem ReadItemIsoStorage(string filename)
        {
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    using (IsolatedStorageFileStream isFiStream = isFile.OpenFile(filename, FileMode.Open, FileAccess.Read))
                    {
                        StreamReader sr = new StreamReader(isFiStream);
                        string temp = sr.ReadToEnd();

                        // ReadToEnd left the stream at its end, so it is moved back to the start
                        // before Deserialize reads it.
                        isFiStream.Position = 0;

                        //反序列化ReaderItem项
                        XmlSerializer xs = new XmlSerializer(typeof(ReaderItem));
                        ReaderItem Item = (ReaderItem)xs.Deserialize(isFiStream);
                        // Undoes the escaping that WriteXmlToIsoStorage applied before
                        // serializing. A missing file or bad XML is caught below and gives null.
                        return readeritemClear(Item, true);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Spaces inside each value become dashes, so the parts of the result stay separated by
        /// spaces. The format is D_maker-name OS_version V_iddigits S_width*height N_.
        /// </summary>
        public static string GetDeviceInfo()
        {
            string deviceName = DeviceExtendedProperties.GetValue("DeviceName").ToString();
            deviceName = deviceName.Replace(" ", "-");
            String deviceManufacturer = DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString();
            byte[] deviceId = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            string result = string.Empty;
            for (int i = 0; i < deviceId.Length; i++)//将byte[]数组转换为string类型，比如两个元素的数组分别为49和50，那么到这里的结果就是4950.
            {
                result += deviceId[i].ToString();
            }
            deviceManufacturer = deviceManufacturer.Replace(" ", "-");
            string OsVersion = Environment.OSVersion.ToString();
            OsVersion = OsVersion.Replace(" ", "-");
            // ActualWidth and ActualHeight come from the running application's content area, so
            // this needs a live Application.Current.
            string ScreenSize = string.Format("{0}*{1}", System.Windows.Application.Current.Host.Content.ActualWidth, System.Windows.Application.Current.Host.Content.ActualHeight);
            string DecordAndAnti = "";
            string InfoAll = string.Format("D_{0}-{1} OS_{2} V_{3} S_{4} N_{5} ", deviceManufacturer, deviceName, OsVersion, result, ScreenSize, DecordAndAnti);
            return InfoAll;

        }

        public static string GetIsolatedStorageRootPath()
        {

            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string str = isFile.GetType().GetField("m_FullPath", System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic).GetValue(isFile).ToString();
            }

            return "";
        }
        /// <summary>
        /// 读取文章
        /// </summary>
        /// <param name="directoryName"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static IEnumerable<ReaderItem> ReadIsoStorage(string directoryName, int count)
        {
            // Returns null when the folder or its .xml files are missing. With count -1 it returns
            // at most one item: the newest that loads and whose name contains ".jpg". With count
            // above 0 it returns up to count of the newest items. With count 0 or any other
            // negative value it returns all of them. Apart from the -1 case, the list is sorted
            // oldest first.
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Only the four characters that HttpFilenameReplace handles are escaped.
                // Backslashes survive, so a path such as "user\tag\" keeps its separators.
                directoryName = HttpFilenameReplace(directoryName, false);
                if (!isFile.DirectoryExists(directoryName))
                {
                    return null;
                }

                // The pattern and, below, each file name are appended directly to directoryName.
                // The caller's path must therefore end with a separator. GetFileNames returns bare
                // names, which is why the folder is added again before reading.
                string[] filenames = isFile.GetFileNames(directoryName + "*.xml");
                Array.Sort(filenames, (p1, p2) => Comparer<string>.Default.Compare(p2, p1));
                if (filenames.Length == 0)
                {
                    return null;
                }
                List<ReaderItem> listItem = new List<ReaderItem>();
                // Only one item with pictures is taken, and break stops at the first that loads.
                // Files that fail to load are skipped.
                if (count == -1)
                {
                    ReaderItem Item;
                    foreach (string filename in filenames)
                    {
                        Item = ReadItemIsoStorage(directoryName + filename);
                        if (Item != null && filename.Contains(".jpg"))
                        {
                            listItem.Add(Item);
                            break;
                        }
                    }
                }
                else
                {
                    int icount = 0;
                    ReaderItem Item;
                    foreach (String filename in filenames)
                    {
                        Item = ReadItemIsoStorage(directoryName + filename);
                        if (Item != null)
                        {
                            listItem.Add(Item);
                            // icount only counts when count is positive. With count 0, the break
                            // test never passes and every file is read. For example, with count 3
                            // and five files, the three newest by name are read and then sorted
                            // oldest first.
                            if (count > 0)
                            {
                                icount++;
                            }
                            if (icount >= count && count > 0)
                                break;
                        }
                    }
                    listItem.Sort((p1, p2) => Comparer<DateTimeOffset>.Default.Compare(p1.PublishDate, p2.PublishDate));
                }
                return listItem;
            }
        }

        public static List<string> GetDirectories(string Directory)
        {
            using (IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // The "\*" pattern lists the subfolder names directly inside Directory. A
                    // missing folder, or any other error, is caught and gives null.
                    List<string> directoryNames = new List<string>(isFile.GetDirectoryNames("\\" + Directory + "\\*"));
                    // The sort runs on the escaped names, so the order follows the escaped form,
                    // where "&#47;" sorts by '&'.
                    directoryNames.Sort((p1, p2) => Comparer<string>.Default.Compare(p1, p2));
                    for (int i = 0; i < directoryNames.Count; i++)
                    {
                        directoryNames[i] = HttpFilenameReplace(directoryNames[i], true);
                    }
                    return directoryNames;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static string[] GetPicUrl(string htmlContent)
        {
            Regex regImgTags = new Regex(@"http://[^\s<>]*\.(jpg|png|bmp)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            MatchCollection matchesImgs = regImgTags.Matches(htmlContent);

            int i = 0;
            // The array always exists. It is empty when nothing matches, so callers can read
            // Length without a null check.
            string[] imgUrl = new string[matchesImgs.Count];
            foreach (Match match in matchesImgs)
            {
                imgUrl[i++] = match.Groups[0].Value;
            }
            return imgUrl;
        }

        public static string ReplaceHtmlLabel(string html)
        {
            // Removes everything from each "<" to the next ">". For example, "<b>hi</b>" becomes
            // "hi".
            Regex regex = new Regex(@"<[^>]+>", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return regex.Replace(html, "");
        }

        public static string GetHtmlSummaryWithLocalPic(string htmlContent, string PicDirectoryName)
        {
            Regex regImgTags = new Regex(@"<img[^>]+/(?!\s*>)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return regImgTags.Replace(htmlContent, "<img src=\"" + PicDirectoryName + "\\");
        }

        public static string ConvertParagraphFromHtml(string htmlContent)
        {
            // No IgnoreCase is given, so only lowercase img and src are matched. Each matching tag
            // is replaced by the first image URL inside it, followed by a space. The URL is empty
            // if the tag holds none.
            Regex regImgTags = new Regex(@"<img\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>");
            htmlContent = regImgTags.Replace(htmlContent, new MatchEvaluator(CapImgText));

            Regex regex = new Regex(@"http://[^\s<>]*\.(jpg|png|bmp|gif)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            Regex regLocalPicTags = new Regex(@"</(?!p\b|br\b).*?>|<(?!p\b|br\b|/).*?>", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            htmlContent = regLocalPicTags.Replace(htmlContent, "");

            // Bare image URLs in the text are wrapped as well, not only the ones taken from img
            // tags.
            htmlContent = regex.Replace(htmlContent, new MatchEvaluator(CapText));
            return htmlContent;

        }

        private static string CapText(Match m)
        {
            String cap = m.ToString();
            return @"<img src=""" + cap + @""" />";
        }
        private static string CapImgText(Match m)
        {
            String cap = m.ToString();
            Regex regex = new Regex(@"http://[^\s<>]*\.(jpg|png|bmp|gif)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return regex.Match(cap).Value + " ";
        }

        public static StringBuilder ClearHtml(StringBuilder html)
        {
            // The lazy match removes from "font-size:" up to the first "px" after it. For example,
            // "font-size:12px;color:red" becomes ";color:red". A font-size with no "px" after it
            // is left alone.
            Regex regFont = new Regex(@"font-size:[\s\S]+?px", RegexOptions.IgnoreCase);
            String SrcContent = regFont.Replace(html.ToString(), "");
            StringBuilder sb = new StringBuilder(SrcContent);
            return sb;
        }

        public static StringBuilder ConvertExtendedASCII(string HTML)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder stringBuilder = new StringBuilder(HTML);

            for (int i = 0; i < stringBuilder.Length; i++)
            {
                // Each UTF-16 code unit above 127 is written as a decimal entity. For example, 'é'
                // (233) becomes "&#233;".
                if (Convert.ToInt32(stringBuilder[i]) > 127)
                    sb.Append("&#" + Convert.ToInt32(stringBuilder[i]) + ";");
                else
                    sb.Append(stringBuilder[i]);
            }

            return sb;
        }

        public static List<PicUrl> SaveXmlToIsoStorage(ReaderItem readerItem, bool OfflineMode)
        {
            // Entities are restored before filenameClear runs. In the other order, "&lt;" would
            // turn into "<" after cleanup and end up in the folder name.
            readerItem.Title = strclear(readerItem.Title, true);
            readerItem.Feed.Title = strclear(readerItem.Feed.Title, true);
            readerItem.Title = filenameClear(readerItem.Title);
            readerItem.Feed.Title = filenameClear(readerItem.Feed.Title);
            if (OfflineMode)
            {
                List<PicUrl> lpicUrl = new List<PicUrl>();
                string[] URLArr = GetPicUrl(readerItem.Summary);
                // Tags[0] is escaped as WriteXmlToIsoStorage escapes it, so the pictures' folder
                // sits beside the article's XML.
                WriteDirectory(HttpFilenameReplace(readerItem.Tags[0], false), readerItem.Title);
                // Img sources now point into the Title folder created just above.
                readerItem.Summary = GetHtmlSummaryWithLocalPic(readerItem.Summary, readerItem.Title);
                if (WriteXmlToIsoStorage(readerItem, URLArr.Length > 0))
                {
                    if (URLArr.Length > 0)
                    {
                        foreach (string url in URLArr)
                        {
                            string filename = url.Substring(url.LastIndexOf('/') + 1);
                            filename = filename.Split(new char[] { '?' })[0];
                            if (filename.IndexOf('.') > -1)
                            {
                                // Builds UserName\escapedTag\Title\filename, which is the folder
                                // that WriteDirectory created above.
                                string picLocalpath = Path.Combine(settings["UserName"].ToString(), Path.Combine(HttpFilenameReplace(readerItem.Tags[0], false), readerItem.Title)) + "\\" + filename;
                                PicUrl picurl = new PicUrl();
                                picurl.picurl = url;
                                picurl.picLocalpath = picLocalpath;
                                lpicUrl.Add(picurl);
                                // The same list object is stored on every pass, so after the loop
                                // the setting holds every entry.
                                settings["listpicurl"] = lpicUrl;
                            }
                        }
                        return lpicUrl;
                    }
                }
            }
            else
            {
                WriteXmlToIsoStorage(readerItem);
            }
            // Null is returned when not in offline mode, when the write fails, or when the summary
            // had no picture URLs.
            return null;
        }
    }
}
