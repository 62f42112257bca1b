using System;
using System.Web;
using Xamarin.Forms;


namespace ObbeVan.Services
{
    public class WorkWithWebUtilscs
    {
        /// <summary>
        /// Strips any scheme, converts the text to ASCII with IdnMapping and percent-encodes it.
        /// UriBuilder then supplies the default http scheme, so an https input comes back as http.
        /// </summary>
        public static string StringToUrlPath(string str)
        {
            var uri = string.Empty;
            var idn = new System.Globalization.IdnMapping();
            var s = str.Replace("http://", "")
                .Replace("https://", "");
            try
            {
                uri = new UriBuilder(HttpUtility.UrlPathEncode(idn.GetAscii(s)))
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
