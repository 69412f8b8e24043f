/*
 * Declares callbacks that hand a result stream or a decoded bitmap back to the caller.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace BestGoogleReader
{
    /// <summary>
    /// 自定义一种事件类型，当调用端传送的事件发生后输出一个只读流
    /// </summary>
    /// <param name="stream">输出到调用端的只读流</param>
    public delegate void GetDataStreamCallback(Stream stream);

    public delegate void GetPicCallback(BitmapSource bimage);
}
