/*
 * Builds the HTML page shown for one ReaderItem, styled from isolated-storage settings and the
 * Nightmode flag. CreateHtmlStr writes head styles, then a title block coloured with the stored
 * "Color" accent and showing the feed title and date, then the summary as converted by FileHelper.
 * The font size is kept in ApplicationSettings and reread on every get. ConvertExtendedASCII and
 * CheckStr are standalone helpers for escaping non-ASCII characters and stripping markup.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.Phone.Controls;
using Bridezo.Google.Reader;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace BestGoogleReader
{
    public static class CreateHtmlHelper
    {
        private static IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Default used only until a value has been saved under "fontsize".
        /// </summary>
        private static int _fontsize = 20;
        public static int fontsize
        {
            get
            {
                // Reread on each get so that a saved value overrides the field.
                if (settings.Contains("fontsize"))
                {
                    _fontsize = (int)settings["fontsize"];
                }
                return _fontsize;
            }
            set
            {
                // Values outside 14 to 32 are ignored silently, and the previous size is kept.
                if (value >= 14 && value <= 32)
                {
                    _fontsize = value;
                    settings["fontsize"] = _fontsize;
                }
            }
        }
        public static bool Nightmode = false;
        public static string fontcolorset = "rgb(88,55,38)";
        public static string bgcolorset = "rgb(200,200,200)";
        public static string ConvertExtendedASCII(string HTML)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (char c in HTML)
            {
                // Each UTF-16 char is handled alone, so 'é' (233) becomes "&#233;" while ASCII
                // passes through unchanged.
                if (Convert.ToInt32(c) > 127)
                {
                    stringBuilder.Append("&#" + Convert.ToInt32(c) + ";");
                }
                else
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }
        public static string CreateHtmlStr(ReaderItem ri)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><meta http-equiv=content-type content=\"text/html; charset=utf-8\">");
            html.Append("<meta name=\"viewport\" content=\" initial-scale= 1.0, maximum-scale=1, user-scalable=no\"/>");
            if (Nightmode == true) html.Append("<style type=\"text/css\">\nbody {color:rgb(120, 120, 120)}\nimg {width:100% }\n\r\n            </style>\r\n            </head>");
            else html.Append("<style type=\"text/css\">\nbody {color:" + fontcolorset + "}\nimg {width:100% }\n\r\n            </style>\r\n            </head>");
            System.Windows.Media.Color accentColor = (System.Windows.Media.Color)settings["Color"];
            // Alpha is forced to 255 so that ToString yields "#FFRRGGBB", and Substring(3) then
            // drops "#FF" to leave six hex digits, e.g. "#FF1BA1E2" gives "1BA1E2".
            System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(255, accentColor.R, accentColor.G, accentColor.B);
            string colorstr = color.ToString().Substring(3);
            if(Nightmode==true)
            html.Append("<body  bgcolor=\"rgb(20, 20, 20)\"");
            else
                html.Append("<body  bgcolor=\"rgb(230, 228, 200)\"");
            // Reads the fontsize property, so the persisted size applies to the body text.
            html.Append(" style=\"font-size:" + fontsize + "px;WORD-BREAK: break-all\">");
            html.Append("<div  style=\"font-size:26;\">" + EncodeText(ri.Title) + "<br/>");
            html.Append("<font style=\"font-size:18;color:" + colorstr + "\">" + EncodeText(ri.Feed.Title) + " | ");
            html.Append(new DateConverter().Convert(ri.PublishDate, null, null, null) + "<br/></font></div>");
            html.Append("<hr width=90% size=3 color=" + colorstr + " style=\"FILTER: alpha(opacity=100,finishopacity=0,style=1)\"> ");
            html.Append(FileHelper.ConvertParagraphFromHtml(ri.Summary) + "</body></html>");
            return html.ToString();
        }
        private static string EncodeText(object value)
        {
            return HttpUtility.HtmlEncode(Convert.ToString(value));
        }
        public static string CheckStr(string html)
        {
            // Removes opening and closing tags other than br, img and p, every style="..."
            // attribute, and width or height attributes up to their closing quote.
            Regex objReg = new Regex(@"<(?!br|img|p|\/).*?>|<\/(?!br|img|p).*?>|( style="").*?""|(width|height)\S*[\""]", RegexOptions.Multiline | RegexOptions.IgnoreCase);//过滤所有不是标签内内容
            html = objReg.Replace(html, "");
            return html;
        }
    }
}
