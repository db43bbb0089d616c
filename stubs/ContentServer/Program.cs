// Stand-in for the app's web service: the scene and ie config service, its update check, the
// product-verify (licence) server, the video widget service, the editor sign-in and the host of
// the content files. It answers from the sample content in content/ and listens on 127.0.0.1
// only. The app reaches it through http_proxy, so requests name the app's own hosts: routes go by
// path and any host is accepted.
//
// Start:    dotnet ContentServer.dll
//           When ready it prints one line: "listening on http://127.0.0.1:PORT".
// Settings (environment):
//   PORT=N               port to listen on (default: a free one).
//   CONTENT_WRONG_HASH=1 every file entry reports a wrong md5 and hash (sums of other bytes), so
//                        the app's download check fails.
// Uploaded videos are kept in a fresh temp folder, removed when the server stops.
//
// Content (content/):
//   scenes/CODE.json     {"version","timestamp","ies":[IEID,...]}: the scene of an invitation code.
//   ies/IEID.json        one dataset as the app parses it (id, ieId, title, ieTimestamp,
//                        datasetGroup, arTargetConfigs{markerName: SPP config}).
//   videowidgets/ID.json one video widget (an SPP video node plus name, priority, uuid).
//   users.json           {"users":[{"username","password","id"}]}: who may sign in.
//   files/...            the files themselves, served at /content/files/...
//   Anywhere in those JSON files, an object holding "file" (a path under content/) and "type",
//   "uuid", "id", "timestamp" (optional "fileName") stands for a file entry: the server answers
//   it as {"type","uuid","id","fileName","size","md5","hash","url","timestamp"}, with size, md5
//   and hash (Qiniu etag) computed from the file on disk and url http://HOST/content/PATH, HOST
//   being the host the request named.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ContentServer
{
    public static class Program
    {
        // The app's codes: TargetManager maps 410011/410012 to "can't find the AR content".
        private const string Scene_Not_Exist_Code = "410011";
        private const string Ie_Not_Exist_Code = "410012";
        private const string Refused_Code = "1";

        public static async Task Main(string[] args)
        {
            string contentDir = Path.Combine(AppContext.BaseDirectory, "content");
            bool wrongHash = Environment.GetEnvironmentVariable("CONTENT_WRONG_HASH") == "1";
            string uploadDir = Path.Combine(Path.GetTempPath(), "contentserver-uploads-" + Environment.ProcessId);
            Directory.CreateDirectory(uploadDir);

            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole(options => options.LogToStandardErrorThreshold = LogLevel.Trace);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            string port = Environment.GetEnvironmentVariable("PORT");
            builder.WebHost.UseUrls("http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "0" : port));

            WebApplication app = builder.Build();
            ContentStore content = new ContentStore(contentDir, wrongHash);
            VideoWidgetStore widgets = new VideoWidgetStore(content, uploadDir);

            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(contentDir),
                RequestPath = "/content",
                ServeUnknownFileTypes = true,
            });
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(uploadDir),
                RequestPath = "/uploads",
                ServeUnknownFileTypes = true,
            });

            // Scene by invitation code: NOT-encoded {"errorCode","deviceScene":{version,timestamp,datasets}}.
            app.MapGet("/service/{serviceId}/request", (HttpContext context) =>
            {
                string sceneId = context.Request.Query["sceneId"];
                JsonObject scene = content.LoadJson(Path.Combine("scenes", sceneId + ".json")) as JsonObject;
                if (scene == null)
                {
                    return Encoded(Error(Scene_Not_Exist_Code, "scene not found: " + sceneId));
                }

                JsonArray datasets = new JsonArray();
                foreach (JsonNode ieId in scene["ies"].AsArray())
                {
                    JsonObject ie = content.LoadIe(ieId.ToString(), HostOf(context));
                    if (ie != null)
                    {
                        datasets.Add(ie);
                    }
                }
                return Encoded(new JsonObject
                {
                    ["errorCode"] = "0",
                    ["deviceScene"] = new JsonObject
                    {
                        ["version"] = scene["version"].DeepClone(),
                        ["timestamp"] = scene["timestamp"].DeepClone(),
                        ["datasets"] = datasets,
                    },
                });
            });

            // One ie: NOT-encoded {"errorCode","cloudScene":{version,timestamp,datasets:[ie]}}.
            app.MapGet("/service/{serviceId}/requestIe", (HttpContext context) =>
            {
                string ieId = context.Request.Query["id"];
                JsonObject ie = content.LoadIe(ieId, HostOf(context));
                if (ie == null)
                {
                    return Encoded(Error(Ie_Not_Exist_Code, "ie not found: " + ieId));
                }
                return Encoded(new JsonObject
                {
                    ["errorCode"] = "0",
                    ["cloudScene"] = new JsonObject
                    {
                        ["version"] = "2_0_0",
                        ["timestamp"] = ie["ieTimestamp"].DeepClone(),
                        ["datasets"] = new JsonArray(ie),
                    },
                });
            });

            // Update check, plain JSON: {"errorCode":"0","result":{"ieId","ieTimestamp"}}.
            app.MapGet("/service/{serviceId}/CheckIeUpdateDebug", (HttpContext context) =>
            {
                string ieId = context.Request.Query["ieId"];
                JsonObject ie = content.LoadIe(ieId, HostOf(context));
                if (ie == null)
                {
                    return Json(Error(Ie_Not_Exist_Code, "ie not found: " + ieId));
                }
                return Json(new JsonObject
                {
                    ["errorCode"] = "0",
                    ["result"] = new JsonObject
                    {
                        ["ieId"] = ieId,
                        ["ieTimestamp"] = ie["ieTimestamp"].DeepClone(),
                    },
                });
            });

            // The licence server: it never certifies anything.
            app.Map("/mobile/product-verify-v2", () => Json(Error(Refused_Code, "product certification refused")));

            // Editor sign-in: {"errorCode":"0","result":{"id","username"}} for a user of users.json.
            app.MapGet("/service/login", (HttpContext context) =>
            {
                string userName = context.Request.Query["username"];
                string password = context.Request.Query["password"];
                JsonArray users = content.LoadJson("users.json")["users"].AsArray();
                JsonNode user = users.FirstOrDefault(u => u["username"].ToString() == userName && u["password"].ToString() == password);
                if (user == null)
                {
                    return Json(Error(Refused_Code, "wrong user name or password"));
                }
                return Json(new JsonObject
                {
                    ["errorCode"] = "0",
                    ["result"] = new JsonObject { ["id"] = user["id"].ToString(), ["username"] = userName },
                });
            });

            // Video upload (multipart, file field "res"): {"errorCode":"0","result":{"resourceGroupId","resourceGroupUuid"}}.
            app.MapPost("/index.php/ResourceUploadApi/UploadVideo", async (HttpContext context) =>
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                IFormFile file = form.Files.GetFile("res");
                if (file == null || file.Length == 0)
                {
                    return Json(Error(Refused_Code, "no video file in field res"));
                }
                byte[] data;
                using (MemoryStream buffer = new MemoryStream())
                {
                    await file.CopyToAsync(buffer);
                    data = buffer.ToArray();
                }
                JsonObject group = widgets.Upload(file.FileName, data, form["characterSubType"], HostOf(context));
                return Json(new JsonObject
                {
                    ["errorCode"] = "0",
                    ["result"] = new JsonObject { ["resourceGroupId"] = group["id"].ToString(), ["resourceGroupUuid"] = group["uuid"].ToString() },
                });
            });

            // Widget creation: {"errorCode":"0","result":{"id","uuid"}}.
            app.MapPost("/service/index.php/VeldeTorToolApi/CreateVideoWidget", async (HttpContext context) =>
            {
                Dictionary<string, string> form = await ReadFields(context.Request);
                JsonObject widget = widgets.Create(form["resourceGroupId"], form["resourceGroupUuid"]);
                if (widget == null)
                {
                    return Json(Error(Refused_Code, "resource group not found"));
                }
                return Json(new JsonObject
                {
                    ["errorCode"] = "0",
                    ["result"] = new JsonObject { ["id"] = widget["id"].ToString(), ["uuid"] = widget["uuid"].ToString() },
                });
            });

            // Widget update: {"errorCode":"0","result":"Success"}.
            app.MapPost("/service/index.php/VeldeTorToolApi/UpdateVideoWidget", async (HttpContext context) =>
            {
                Dictionary<string, string> form = await ReadFields(context.Request);
                if (!widgets.Update(form["id"], form, HostOf(context)))
                {
                    return Json(Error(Refused_Code, "video widget or resource group not found"));
                }
                return Json(new JsonObject { ["errorCode"] = "0", ["result"] = "Success" });
            });

            // Widget query: {"errorCode":"0","result":{SPP video node with id, uuid, name, priority}}.
            app.MapPost("/service/index.php/VeldeTorToolApi/queryVideoWidget", async (HttpContext context) =>
            {
                Dictionary<string, string> form = await ReadFields(context.Request);
                string id = form["id"];
                JsonObject widget = widgets.Get(id, HostOf(context));
                if (widget == null)
                {
                    return Json(Error(Refused_Code, "video widget not found: " + id));
                }
                return Json(new JsonObject { ["errorCode"] = "0", ["result"] = widget.DeepClone() });
            });

            // The bundles' HTTP middleware: echoes the method and form fields it was sent.
            app.Map("/echo", async (HttpContext context) =>
            {
                JsonObject fields = new JsonObject();
                foreach (KeyValuePair<string, string> pair in await ReadFields(context.Request))
                {
                    fields[pair.Key] = pair.Value;
                }
                return Json(new JsonObject
                {
                    ["errorCode"] = "0",
                    ["method"] = context.Request.Method,
                    ["form"] = fields,
                });
            });

            app.Lifetime.ApplicationStopped.Register(() => Directory.Delete(uploadDir, true));

            await app.StartAsync();
            Console.WriteLine("listening on " + app.Urls.First());
            Console.Out.Flush();
            await app.WaitForShutdownAsync();
        }

        private static string HostOf(HttpContext context)
        {
            return context.Request.Host.Value;
        }

        private static JsonObject Error(string code, string message)
        {
            return new JsonObject { ["errorCode"] = code, ["errorMessage"] = message };
        }

        private static IResult Json(JsonObject answer)
        {
            return Results.Text(answer.ToJsonString(ContentStore.JsonOptions), "application/json; charset=utf-8");
        }

        private static IResult Encoded(JsonObject answer)
        {
            return Results.Bytes(ContentStore.EncodeNaiveBit(answer.ToJsonString(ContentStore.JsonOptions)), "application/octet-stream");
        }

        private static async Task<Dictionary<string, string>> ReadFields(HttpRequest request)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            if (request.HasFormContentType)
            {
                IFormCollection form = await request.ReadFormAsync();
                foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in form)
                {
                    fields[pair.Key] = pair.Value.ToString();
                }
            }
            return fields;
        }
    }
}
