// Stand-in for the remote template-mapping server that WebApiParser posts to. It answers
// POST /mapping: the TemplateId of the posted JSON picks a template of templates.json, and
// Segment1-5 fill its {Segment1}-{Segment5} placeholders. An unknown TemplateId gets an empty body.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MappingServer
{
    public class Template
    {
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class MappingServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Template> templates;

        public MappingServer(string prefix, string templateFile)
        {
            listener.Prefixes.Add(prefix);
            templates = JsonConvert.DeserializeObject<Dictionary<string, Template>>(File.ReadAllText(templateFile));
        }

        public static void Main()
        {
            var prefix = ConfigurationManager.AppSettings["Prefix"];
            var server = new MappingServer(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates.json"));
            var cancelled = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                cancelled.Set();
            };
            server.Start();
            Console.WriteLine("Template mapping stand-in listening on {0}mapping, press Ctrl+C to stop.", prefix);
            cancelled.WaitOne();
            server.Stop();
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (var response = context.Response)
                {
                    if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath.TrimEnd('/') != "/mapping")
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    string json;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        json = reader.ReadToEnd();
                    }
                    var data = Encoding.UTF8.GetBytes(Map(JObject.Parse(json)));
                    Console.WriteLine("{0:HH:mm:ss} mapped {1}", DateTime.Now, json);
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(data, 0, data.Length);
                }
            }
        }

        private string Map(JObject parameter)
        {
            Template template;
            var templateId = (string)parameter["TemplateId"];
            if (templateId == null || !templates.TryGetValue(templateId, out template))
            {
                return string.Empty;
            }
            return JsonConvert.SerializeObject(new
            {
                Id = (string)parameter["Id"],
                Subject = Fill(template.Subject, parameter),
                Body = Fill(template.Body, parameter)
            });
        }

        private static string Fill(string text, JObject parameter)
        {
            for (var i = 1; i <= 5; i++)
            {
                text = text.Replace("{Segment" + i + "}", (string)parameter["Segment" + i] ?? string.Empty);
            }
            return text;
        }
    }
}
