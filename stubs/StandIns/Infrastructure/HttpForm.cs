// Stand-in for the GAIA framework's HTTP form client: posts raw data and returns the response body.
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;

namespace SydaDor.GAIA.Infrastructure
{
    public class HttpFormPostRawRequest
    {
        public bool IsUseCache { get; set; }
        public string Url { get; set; }
        public string Data { get; set; }
        public string ContentType { get; set; }
    }

    public class HttpFormResponse
    {
        public string Response { get; set; }
    }

    public interface IHttpForm
    {
        HttpFormResponse Post(HttpFormPostRawRequest request);
    }

    public class HttpForm : IHttpForm
    {
        public HttpFormResponse Post(HttpFormPostRawRequest request)
        {
            var web = (HttpWebRequest)WebRequest.Create(request.Url);
            web.Method = "POST";
            web.ContentType = request.ContentType;
            if (!request.IsUseCache)
            {
                web.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            }
            var data = Encoding.UTF8.GetBytes(request.Data ?? string.Empty);
            using (var stream = web.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (var response = web.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new HttpFormResponse { Response = reader.ReadToEnd() };
            }
        }
    }
}
