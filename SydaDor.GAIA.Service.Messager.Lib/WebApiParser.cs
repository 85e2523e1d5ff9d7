/*
 * Sends a parser request as JSON to a remote web service and returns the reply as a ParsedMessage.
 * Process binds the "mapping" template onto the address given to the constructor, posts the
 * serialized ParserParameter through the IHttpForm registered as "Base", and deserializes whatever
 * text comes back.
 */
using System;
using System.Collections.Specialized;
using Newtonsoft.Json;
using SydaDor.GAIA.Infrastructure;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    public class WebApiParser : IEmailParser
    {
        private String _remoteUrl = String.Empty;
        public WebApiParser(String remoteUrl)
        {
            _remoteUrl = remoteUrl;
        }
        public ParsedMessage Process(ParserParameter msg)
        {
            var template = new UriTemplate("mapping");
            // new Uri throws if the stored address is not an absolute URI, for example an empty
            // string.
            var baseAddress = new Uri(_remoteUrl);
            var vals = new NameValueCollection();
            // The value set is empty, so binding only appends "mapping" to the base address.
            var uri = template.BindByName(baseAddress, vals);

            var request = new HttpFormPostRawRequest();
            request.IsUseCache = false;
            request.Url = uri.ToString();
            request.Data = Serialize<ParserParameter>(msg);
            request.ContentType = "application/json";
            var result = IoC.Resolve<IHttpForm>("Base").Post(request).Response;
            ParsedMessage pm = null;
            // An empty response falls back to the unparsed subject and body, so the mail is still
            // sent as it was queued.
            if (String.IsNullOrEmpty(result))
            {
                pm = new ParsedMessage();
                pm.Id = msg.Id;
                pm.Subject = msg.Subject;
                pm.Body = msg.Body;
            }
            else
            {
                // A non-empty response must deserialize as ParsedMessage JSON; a parse error
                // throws to the caller.
                pm = Deserialize<ParsedMessage>(result);
            }
            return pm;
        }

        private T Deserialize<T>(string sJson) where T : class
        {
            if (String.IsNullOrEmpty(sJson)) return null;
            return JsonConvert.DeserializeObject<T>(sJson);
        }

        private string Serialize<T>(T obj)
        {
            // A null object gives null data, not the JSON text "null".
            if (obj == null)
                return null;
            return JsonConvert.SerializeObject(obj);
        }
    }
}
