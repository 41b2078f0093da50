// Stand-in for the app's server, which can't be had: the API at https://api.app-project.example/1.0/
// (form-urlencoded POSTs, field "page" names the call, JSON reply with "Status":"1" on success), the ad
// and lead server, the screenshot service and the Sentry ingest, all on one ASP.NET Core minimal API.
// Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080 [--data <folder>]
// (data folder: --data, else env EVTEREX_SERVER_DATA, else stubs/ApiServer/state).
// Replies are computed from the state file in the data folder and the sample files in stubs/ApiServer/data.
// A sample file put in the data folder (e.g. pay_dates.csv, config.json) replaces the one in stubs/ApiServer/data.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.ResponseCompression;

namespace ApiServer;

/// <summary>One request as the handlers see it: form and query fields, and the server's own base URL.</summary>
public class Req
{
    public Dictionary<string, string> F = new();
    public string Base = "";
    public IFormFileCollection Files;

    public string Get(string Key) => F.TryGetValue(Key, out var Value) && Value != null ? Value : "";
    public bool Has(string Key) => F.ContainsKey(Key);
}

public static partial class Server
{
    static readonly object Gate = new();
    static State S;
    static Sample D;
    static string Data_Dir;
    static string State_File;

    static readonly JsonSerializerOptions Reply_Options = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static readonly Dictionary<string, Func<Req, Dictionary<string, object>>> Pages = new()
    {
        ["user_add"] = User_Add,
        ["login"] = Login,
        ["user_forgot_login"] = User_Forgot,
        ["user_forgot_password"] = User_Forgot,
        ["user_forgot_activate"] = User_Forgot,
        ["user_data_edit"] = User_Data_Edit,
        ["user_password_edit"] = User_Password_Edit,
        ["user_delete"] = User_Delete,
        ["user_sync"] = User_Sync,
        ["mobile_device"] = Mobile_Device,
        ["mobile_device_alive"] = Mobile_Device_Alive,
        ["kg_config_version"] = KG_Config_Version,
        ["kg_amount"] = KG_Amount,
        ["kg_kinderbonus_check"] = KG_Kinderbonus_Check,
        ["kg_news"] = KG_News,
        ["app_recommendation"] = App_Recommendation,
        ["test_api"] = Test_API,
        ["debug_push_to_me"] = Debug_Push_To_Me,
    };

    public static void Main(string[] args)
    {
        var Builder = WebApplication.CreateBuilder(args);
        Builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        Builder.Services.Configure<FormOptions>(o => { o.ValueLengthLimit = int.MaxValue; o.MultipartBodyLengthLimit = 512L * 1024 * 1024; });
        Builder.Services.AddResponseCompression(o => o.Providers.Add<GzipCompressionProvider>());

        string Project_Dir = Find_Project_Dir();
        Data_Dir = Path.GetFullPath(First_Set(Builder.Configuration["data"], Environment.GetEnvironmentVariable("EVTEREX_SERVER_DATA")) ?? Path.Combine(Project_Dir, "state"));
        State_File = Path.Combine(Data_Dir, "state.json");
        D = Sample.Load(Path.Combine(Project_Dir, "data"), Data_Dir);
        S = Store.Load(State_File);
        Console.WriteLine("ApiServer: state " + State_File + ", sample data " + Path.Combine(Project_Dir, "data"));

        var App = Builder.Build();
        App.UseResponseCompression();

        // The API: one URL for the "page" calls, and sub-paths for the others.
        App.MapPost("/1.0/", async Task<IResult> (HttpContext C) =>
        {
            var R = await Read_Request(C);
            if (R.Get("page") == "kg_termine")
            {
                lock (Gate) { return Results.Text(KG_Termine(R), "text/csv", Encoding.UTF8); }
            }
            return Answer(R, Page);
        });
        Map_Form(App, "/1.0/rc/", Remote_Config);
        Map_Form(App, "/1.0/picture_upload/", Picture_Upload);
        Map_Form(App, "/1.0/picture_get/", Picture_Get);
        Map_Form(App, "/1.0/app_error_list/", App_Error_List);
        Map_Form(App, "/1.0/diagnostic_data/", Diagnostic_Data);

        // Ad server (ad requests), lead tracking, screenshot service.
        Map_Form(App, "/ads/", Ad_Request);
        Map_Form(App, "/lead/", Lead);
        Map_Form(App, "/lead/{**rest}", Lead);
        Map_Form(App, "/screenshot/app_screenshot_init.php", Screenshot_Init);
        Map_Form(App, "/screenshot/app_screenshot_upload.php", Screenshot_Upload);
        App.MapGet("/img/{name}", (string name) =>
        {
            string File_Path = Path.Combine(D.Image_Dir, Path.GetFileName(name));
            return File.Exists(File_Path) ? Results.File(File.ReadAllBytes(File_Path), "image/png") : Results.NotFound();
        });

        // Sentry ingest (DSN http://<key>@host:port/<project>).
        App.MapPost("/api/{project}/envelope/", async (HttpContext C, string project) => Results.Json(Sentry_Envelope(C, project, await Read_Body(C)), Reply_Options));
        App.MapPost("/api/{project}/store/", async (HttpContext C, string project) => Results.Json(Sentry_Store(C, project, await Read_Body(C)), Reply_Options));

        App.Run();
    }

    #region Transport

    static void Map_Form(WebApplication App, string Pattern, Func<Req, Dictionary<string, object>> Handler)
    {
        App.MapPost(Pattern, async Task<IResult> (HttpContext C) => Answer(await Read_Request(C), Handler));
    }

    /// <summary>Runs a handler under the state lock; an exception becomes a Status "0" reply, as the app expects a JSON body.</summary>
    static IResult Answer(Req R, Func<Req, Dictionary<string, object>> Handler)
    {
        Dictionary<string, object> Reply;
        lock (Gate)
        {
            try
            {
                Reply = Handler(R);
            }
            catch (Exception Ex)
            {
                Console.WriteLine("ApiServer error: " + Ex);
                Reply = Fail("Server error: " + Ex.Message);
            }
        }
        return Results.Text(JsonSerializer.Serialize(Reply, Reply_Options), "application/json", Encoding.UTF8);
    }

    static async Task<Req> Read_Request(HttpContext C)
    {
        var R = new Req { Base = C.Request.Scheme + "://" + C.Request.Host };
        foreach (var Item in C.Request.Query) { R.F[Item.Key] = Item.Value.ToString(); }
        if (C.Request.HasFormContentType)
        {
            IFormCollection Form;
            try
            {
                Form = await C.Request.ReadFormAsync();
            }
            catch (InvalidDataException)
            {
                // An empty multipart body (one part without name, as HttpClient sends a form with no parts) carries no fields.
                Form = FormCollection.Empty;
            }
            foreach (var Item in Form) { R.F[Item.Key] = Item.Value.ToString(); }
            R.Files = Form.Files;
        }
        return R;
    }

    /// <summary>The raw body, unpacked when it was sent gzip or deflate compressed (the Sentry SDK compresses).</summary>
    static async Task<byte[]> Read_Body(HttpContext C)
    {
        Stream Body = C.Request.Body;
        string Encoding_Name = C.Request.Headers.ContentEncoding.ToString().ToLowerInvariant();
        if (Encoding_Name.Contains("gzip")) { Body = new System.IO.Compression.GZipStream(Body, System.IO.Compression.CompressionMode.Decompress); }
        else if (Encoding_Name.Contains("deflate")) { Body = new System.IO.Compression.ZLibStream(Body, System.IO.Compression.CompressionMode.Decompress); }
        var Memory = new MemoryStream();
        await Body.CopyToAsync(Memory);
        return Memory.ToArray();
    }

    static Dictionary<string, object> Page(Req R)
    {
        return Pages.TryGetValue(R.Get("page"), out var Handler) ? Handler(R) : Fail("Unknown page '" + R.Get("page") + "'");
    }

    static Dictionary<string, object> Ok() => new() { ["Status"] = "1" };

    static Dictionary<string, object> Fail(string Reason) => new() { ["Status"] = "0", ["Reason"] = Reason };

    static void Save() => Store.Save(S, State_File);

    /// <summary>Now without the part below a second, so it matches the "yyyy-MM-dd HH:mm:ss" sync times the app sends back.</summary>
    static DateTime Now_Seconds()
    {
        var Now = DateTime.Now;
        return new DateTime(Now.Ticks - Now.Ticks % TimeSpan.TicksPerSecond, Now.Kind);
    }

    static string First_Set(params string[] Values) => Values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

    /// <summary>The folder holding ApiServer.csproj, found upwards from the program (bin/…) or from the current folder.</summary>
    static string Find_Project_Dir()
    {
        for (var Dir = new DirectoryInfo(AppContext.BaseDirectory); Dir != null; Dir = Dir.Parent)
        {
            if (File.Exists(Path.Combine(Dir.FullName, "ApiServer.csproj"))) { return Dir.FullName; }
        }
        string From_Cwd = Path.Combine(Directory.GetCurrentDirectory(), "stubs", "ApiServer");
        return Directory.Exists(From_Cwd) ? From_Cwd : Directory.GetCurrentDirectory();
    }

    /// <summary>Copies a sample object with "{BASE}" replaced by this server's address.</summary>
    static JsonNode With_Base(JsonNode Node, Req R) => JsonNode.Parse(Node.ToJsonString().Replace("{BASE}", R.Base));

    static Dictionary<string, string> Fields_Without_Secrets(Req R)
    {
        return R.F.Where(kv => kv.Key != "User_Login_Hash" && kv.Key != "APP_HASH").ToDictionary(kv => kv.Key, kv => kv.Value);
    }

    #endregion

    #region Config and content (rc/, kg_*, news, recommendations)

    /// <summary>rc/: the remote overrides for all systems merged with those of the asking OS.</summary>
    static Dictionary<string, object> Remote_Config(Req R)
    {
        var Overwrite = new JsonObject();
        foreach (string Part in new[] { "All", R.Get("OS") })
        {
            if (Part != "" && D.Config.Remote_Config.TryGetValue(Part, out var Values))
            {
                foreach (var Item in Values) { Overwrite[Item.Key] = Item.Value?.DeepClone(); }
            }
        }
        var Reply = Ok();
        Reply["OW"] = Overwrite;
        return Reply;
    }

    static Dictionary<string, object> KG_Config_Version(Req R)
    {
        var Reply = Ok();
        Reply["Calendar_Version"] = D.Config.Calendar_Version;
        Reply["Amount_Version"] = D.Config.Amount_Version;
        return Reply;
    }

    static Dictionary<string, object> KG_Amount(Req R)
    {
        var Reply = Ok();
        Reply["Child_Benefit"] = D.Child_Benefit;
        Reply["Amount_Version"] = D.Config.Amount_Version;
        return Reply;
    }

    static Dictionary<string, object> KG_Kinderbonus_Check(Req R)
    {
        if (D.Bonus_Months.Count < 3)
        {
            return Fail("No bonus months");
        }
        var Reply = Ok();
        for (int i = 0; i < 3; i++)
        {
            Reply["Month_Bonus_" + (i + 1)] = D.Bonus_Months[i].Month;
            Reply["Month_Bonus_" + (i + 1) + "_Amount"] = D.Bonus_Months[i].Amount.ToString();
        }
        return Reply;
    }

    /// <summary>kg_termine: the pay dates as pipe-separated CSV (read by CsvHelper into table_pay_date_list).</summary>
    static string KG_Termine(Req R)
    {
        var Text = new StringBuilder("Pay_Date|Pay_Date_Year|Child_Pay_Number|Pay_Date_Day\n");
        foreach (var Row in D.Pay_Dates.OrderBy(p => p.Date).ThenBy(p => p.Number))
        {
            Text.Append(Row.Date).Append('|').Append(Row.Year).Append('|').Append(Row.Number).Append('|').Append(Row.Day).Append('\n');
        }
        return Text.ToString();
    }

    /// <summary>kg_news: the news items already published, newest first.</summary>
    static Dictionary<string, object> KG_News(Req R)
    {
        var Now = DateTime.Now;
        var Reply = Ok();
        Reply["News_List"] = D.News
            .Where(n => DateTime.Parse(n["News_DateTime"].GetValue<string>(), System.Globalization.CultureInfo.InvariantCulture) <= Now)
            .OrderByDescending(n => n["News_DateTime"].GetValue<string>())
            .Select(n => With_Base(n, R))
            .ToList();
        return Reply;
    }

    static Dictionary<string, object> App_Recommendation(Req R)
    {
        var Reply = Ok();
        Reply["Recommendation_List"] = D.Recommendations.Select(a => With_Base(a, R)).ToList();
        return Reply;
    }

    #endregion
}
