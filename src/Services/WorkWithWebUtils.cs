using System;
using System.Web;
using Xamarin.Forms;


namespace ObbeVan.Services
{
    public class WorkWithWebUtils
    {
        /// <summary>
        /// Strips any scheme, converts the text to ASCII with IdnMapping and percent-encodes it.
        /// An https input keeps its scheme; otherwise UriBuilder supplies the default http one.
        /// </summary>
        public static string StringToUrlPath(string str)
        {
            var uri = string.Empty;
            var idn = new System.Globalization.IdnMapping();
            var scheme = str.StartsWith("https://") ? "https://" : "";
            var s = str.Replace("http://", "")
                .Replace("https://", "");
            try
            {
                uri = new UriBuilder(scheme + HttpUtility.UrlPathEncode(idn.GetAscii(s)))
                    .Uri.AbsoluteUri;
            }
            catch (ArgumentException e)
            {
                // Failure gives null instead of an exception, for example when the text is empty
                // after the scheme is stripped.
                Console.WriteLine(e.Message);
                return null;
            }
            catch (UriFormatException e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
            return uri;
        }

        public static Uri StringToUrl(string str)
        {
            // Uri rejects null, so this throws when StringToUrlPath cannot convert the string.
            return new Uri(StringToUrlPath(str));
        }
    }
}
