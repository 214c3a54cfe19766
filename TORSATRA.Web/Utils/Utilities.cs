using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using MinoTia.HL7.ITS;

namespace TORSATRA.Utils
{
    public static class Utilities
    {
        /// <summary>Internet Explorer 7 or older, which shows no base64 images.</summary>
        public static bool IsIE7Browser()
        {
            var browser = HttpContext.Current.Request.Browser;
            return browser.Browser == "IE" && browser.MajorVersion <= 7;
        }

        /// <summary>
        /// The parts of a name written "Last, First Middle" (or "First Middle Last"): FirstName,
        /// LastName and MiddleName, each empty where the name has none.
        /// </summary>
        public static Dictionary<string, string> SplitPersonFullName(string fullName)
        {
            var name = (fullName ?? string.Empty).Trim();
            var comma = name.IndexOf(',');
            var last = comma < 0 ? name.Substring(name.LastIndexOf(' ') + 1) : name.Substring(0, comma).Trim();
            var rest = (comma < 0 ? name.Substring(0, name.Length - last.Length) : name.Substring(comma + 1)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return new Dictionary<string, string>
            {
                { "FirstName", rest.Length > 0 ? rest[0] : string.Empty },
                { "LastName", last },
                { "MiddleName", string.Join(" ", rest.Skip(1)) },
            };
        }

        /// <summary>Deletes the image files written for the pages, so they are written anew.</summary>
        public static void ClearEVSImages()
        {
            var folder = HostingEnvironment.MapPath(ImageConverter.ImageFolder);
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder))
                {
                    File.Delete(file);
                }
            }
        }
    }

    /// <summary>
    /// Writes images kept as base64 text into files of the web root, once each, for the pages.
    /// </summary>
    public static class ImageConverter
    {
        internal const string ImageFolder = "~/Images/EVS/";

        public static string GetImageRelativePath()
        {
            return VirtualPathUtility.ToAbsolute(ImageFolder);
        }

        /// <summary>The images (base64) side by side in one PNG, on their top edge.</summary>
        public static byte[] MergeMultipleImages(List<string> imageBytes)
        {
            var images = imageBytes.Select(x => new Bitmap(new MemoryStream(Convert.FromBase64String(x)))).ToList();
            using (var merged = new Bitmap(Math.Max(1, images.Sum(x => x.Width)), Math.Max(1, images.Select(x => x.Height).DefaultIfEmpty(1).Max())))
            using (var graphics = Graphics.FromImage(merged))
            using (var output = new MemoryStream())
            {
                var left = 0;
                foreach (var image in images)
                {
                    graphics.DrawImage(image, left, 0, image.Width, image.Height);
                    left += image.Width;
                    image.Dispose();
                }
                merged.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }

        public static void GetImageFromByteArray(string imageBytes, string fileName)
        {
            var folder = HostingEnvironment.MapPath(ImageFolder);
            var file = Path.Combine(folder, Path.GetFileName(fileName));
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(file, Convert.FromBase64String(imageBytes));
            }
        }
    }

    /// <summary>
    /// Orders numbers written as text by their value ("2" before "10"); other text as text.
    /// </summary>
    public class NumericComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            long left, right;
            if (long.TryParse(x, out left) && long.TryParse(y, out right))
            {
                return left.CompareTo(right);
            }
            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class TimeSpanExtensions
    {
        /// <summary>A length of stay as days, hours and minutes ("3d 04:05").</summary>
        public static string ElapsedTime(this TimeSpan time)
        {
            return string.Format("{0}d {1:00}:{2:00}", (int)time.TotalDays, time.Hours, time.Minutes);
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }

    /// <summary>
    /// The StrictDecision answers of a coded value.
    /// </summary>
    public static class CDExtensions
    {
        public static bool IsYes(this CD value)
        {
            return value != null && string.Equals(value.code, "Yes", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNo(this CD value)
        {
            return value != null && string.Equals(value.code, "No", StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace TORSATRA.Utils
{
    /// <summary>
    /// The choices of the time pickers: hours, minutes and seconds, two digits each.
    /// </summary>
    public static class TimeLists
    {
        public static readonly List<string> HourList = Enumerable.Range(0, 24).Select(x => x.ToString("00")).ToList();
        public static readonly List<string> MinuteList = Enumerable.Range(0, 60).Select(x => x.ToString("00")).ToList();
        public static readonly List<string> SecondList = MinuteList;
    }
}
