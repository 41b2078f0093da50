// Stand-in for the app's server: devices (mobile_device, mobile_device_alive), what the app reports
// (app_error_list/, diagnostic_data/, test_api, debug_push_to_me), the ad server (ad requests and the
// lead), the screenshot service and the Sentry ingest (envelope/ and store/).
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ApiServer;

public static partial class Server
{
    #region Devices

    static readonly string[] Device_Keys = { "MDAC", "MDV", "OS", "MDFID", "MDFP", "MDNS", "CBEN", "USTATE" };

    static void Take_Device_Fields(Device Dev, Req R)
    {
        foreach (string Key in Device_Keys)
        {
            if (R.Has(Key)) { Dev.Fields[Key] = R.Get(Key); }
        }
        var U = Find_User(R);
        if (U != null) { Dev.User_ID = U.User_ID; }
    }

    /// <summary>mobile_device: registers the phone (MDID 0 or unknown gives a new ID) or updates it; replies its MDID.</summary>
    static Dictionary<string, object> Mobile_Device(Req R)
    {
        int.TryParse(R.Get("MDID"), out int MDID);
        var Dev = MDID > 0 ? S.Devices.Find(d => d.MDID == MDID) : null;
        if (Dev == null && R.Get("MDFID") != "")
        {
            // The same push token is the same phone.
            Dev = S.Devices.Find(d => d.Fields.GetValueOrDefault("MDFID") == R.Get("MDFID"));
        }
        if (Dev == null)
        {
            Dev = new Device { MDID = S.Next("Device"), Created = DateTime.Now };
            S.Devices.Add(Dev);
        }
        Take_Device_Fields(Dev, R);
        Dev.Last_Sync = DateTime.Now;
        Save();
        var Reply = Ok();
        Reply["MDID"] = Dev.MDID.ToString();
        return Reply;
    }

    static Dictionary<string, object> Mobile_Device_Alive(Req R)
    {
        int.TryParse(R.Get("MDID"), out int MDID);
        var Dev = S.Devices.Find(d => d.MDID == MDID);
        if (Dev == null) { return Fail("Unknown device " + R.Get("MDID")); }
        Take_Device_Fields(Dev, R);
        Dev.Last_Alive = DateTime.Now;
        Save();
        var Reply = Ok();
        Reply["MDID"] = Dev.MDID.ToString();
        return Reply;
    }

    #endregion

    #region Reports from the app

    static Dictionary<string, object> App_Error_List(Req R)
    {
        if (R.Get("App_Error_Text").Trim() == "") { return Fail("App_Error_Text missing"); }
        var Entry = S.Add_Record("app_error_list", Fields_Without_Secrets(R));
        Save();
        var Reply = Ok();
        Reply["Error_List_ID"] = Entry.ID;
        return Reply;
    }

    /// <summary>diagnostic_data/: a batch of performance data; the first batch of a run gets a new Performance_Session_ID.</summary>
    static Dictionary<string, object> Diagnostic_Data(Req R)
    {
        int.TryParse(R.Get("Performance_Session_ID"), out int Session_ID);
        if (Session_ID <= 0 || Session_ID > S.Counters.GetValueOrDefault("Performance_Session"))
        {
            Session_ID = S.Next("Performance_Session");
        }
        var Fields = Fields_Without_Secrets(R);
        Fields["Performance_Session_ID"] = Session_ID.ToString();
        S.Add_Record("diagnostic_data", Fields);
        Save();
        var Reply = Ok();
        Reply["Performance_Session_ID"] = Session_ID.ToString();
        return Reply;
    }

    /// <summary>test_api: answers with what arrived, the caller's user and the server time.</summary>
    static Dictionary<string, object> Test_API(Req R)
    {
        var Reply = Ok();
        Reply["Server_DateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        Reply["User_ID"] = Find_User(R)?.User_ID ?? 0;
        Reply["Received"] = Fields_Without_Secrets(R);
        return Reply;
    }

    static readonly string[] Push_Categories = { "Advertise", "Notification_Lang", "Notification_Version", "Notify_Just_Show", "Notify_New_News" };

    /// <summary>
    /// debug_push_to_me: records the test pushes that would go to the device with this push token, each as the
    /// "data" string the app reads ({title, message, payload:{Action, Lang, Link, Version}}).
    /// </summary>
    static Dictionary<string, object> Debug_Push_To_Me(Req R)
    {
        string MDFID = R.Get("MDFID");
        if (MDFID == "") { return Fail("MDFID missing"); }
        string Category = R.Get("Push_Cat");
        string[] Categories = Category == "All" ? Push_Categories : Push_Categories.Contains(Category) ? new[] { Category } : null;
        if (Categories == null) { return Fail("Unknown Push_Cat " + Category); }

        var Dev = S.Devices.Find(d => d.Fields.GetValueOrDefault("MDFID") == MDFID);
        string Version = Dev == null ? "" : Dev.Fields.GetValueOrDefault("OS", "").ToLowerInvariant() + Dev.Fields.GetValueOrDefault("MDV", "");
        string Lang = R.Get("L_S") != "" ? R.Get("L_S") : R.Get("L");
        foreach (string Cat in Categories)
        {
            var Payload = new JsonObject
            {
                ["Action"] = Cat == "Notify_New_News" ? "Notify_Just_Show" : Cat,
                ["Lang"] = Lang,
                ["Link"] = Cat == "Notify_New_News" ? "menu_news" : Cat == "Advertise" ? "https://play.google.com/store/apps/details?id=example.familie.haushaltsbuch" : "",
                ["Version"] = Version,
            };
            var Data = new JsonObject
            {
                ["title"] = "Test: " + Cat,
                ["message"] = Cat == "Notify_New_News" ? "Neue Nachrichten zum Kindergeld" : "Test-Benachrichtigung (" + Cat + ")",
                ["payload"] = Payload,
            };
            S.Add_Record("push", new Dictionary<string, string> { ["MDFID"] = MDFID, ["MDID"] = Dev?.MDID.ToString() ?? "", ["Push_Cat"] = Cat, ["data"] = Data.ToJsonString() });
        }
        Save();
        var Reply = Ok();
        Reply["Push_Count"] = Categories.Length;
        return Reply;
    }

    #endregion

    #region Ad server

    /// <summary>The ad client ID (CID) of the asking phone: the one it sends, the one of its MDCID, or a new one.</summary>
    static int Ad_Client_ID(Req R)
    {
        int.TryParse(R.Get("CID"), out int CID);
        string MDCID = R.Get("MDCID");
        var Client = (CID > 0 ? S.Ad_Clients.Find(c => c.CID == CID) : null) ?? (MDCID != "" ? S.Ad_Clients.Find(c => c.MDCID == MDCID) : null);
        if (Client == null)
        {
            Client = new Ad_Client { CID = S.Next("Ad_Client"), MDCID = MDCID };
            S.Ad_Clients.Add(Client);
        }
        Client.Requests++;
        Client.Last_Request = DateTime.Now;
        return Client.CID;
    }

    static readonly Dictionary<string, string[]> Ad_Fields = new()
    {
        ["Banner"] = new[] { "Hash", "Type", "Image_Url", "Full_BackgroundColor", "Full_BorderColor", "Text", "TextColor", "ButtonColor", "Button_Text", "Button_TextColor", "WebView_Html", "Click_Url" },
        ["Textlink"] = new[] { "Hash", "Text", "Click_Url" },
    };

    /// <summary>
    /// The ad request (banner, interstitial and text link alike): the placement (ID) names the kind of ad; the ads
    /// of that kind take turns, or Debug_Ads_ID_6 asks for one. Replies Status, Ad and, with TRA=1, the CID.
    /// </summary>
    static Dictionary<string, object> Ad_Request(Req R)
    {
        string Placement = R.Get("ID");
        if (!D.Ad_Placements.TryGetValue(Placement, out string Kind)) { return Fail("Unknown placement " + Placement); }

        var Reply = Ok();
        if (R.Get("TRA") == "1") { Reply["CID"] = Ad_Client_ID(R).ToString(); }

        var Candidates = D.Ads.Where(a => a.Kind == Kind).ToList();
        Ad Chosen = null;
        if (int.TryParse(R.Get("Debug_Ads_ID_6"), out int Wanted) && Wanted > 0)
        {
            Chosen = Candidates.Find(a => a.Ads_ID == Wanted);
        }
        else if (Candidates.Count > 0)
        {
            int Turn = S.Ad_Rotation.GetValueOrDefault(Placement);
            S.Ad_Rotation[Placement] = Turn + 1;
            Chosen = Candidates[Turn % Candidates.Count];
        }
        Save();

        if (Chosen == null)
        {
            Reply["Status"] = "0";
            Reply["Reason"] = "No Ads";
            Reply["Ad"] = null;
            return Reply;
        }
        var Ad_Json = With_Base(Chosen.Ad_Data, R).AsObject();
        if (Kind != "Interstitial")
        {
            Ad_Json["Last_DateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }
        // Every field of the ad is answered, empty when the ad type does not use it (the app drops a cached banner holding a null).
        foreach (string Field in Ad_Fields.GetValueOrDefault(Kind, Array.Empty<string>()))
        {
            if (Ad_Json[Field] == null) { Ad_Json[Field] = ""; }
        }
        Reply["Ad"] = Ad_Json;
        return Reply;
    }

    /// <summary>The lead (first start of an install): recorded; Counter_Sub counts the leads of that App_ID.</summary>
    static Dictionary<string, object> Lead(Req R)
    {
        var Fields = Fields_Without_Secrets(R);
        S.Add_Record("lead", Fields);
        Save();
        var Reply = Ok();
        Reply["Counter_Sub"] = S.Received["lead"].Count(l => l.Fields.GetValueOrDefault("App_ID", "") == R.Get("App_ID")).ToString();
        return Reply;
    }

    #endregion

    #region Screenshot service

    static Dictionary<string, object> Screenshot_Init(Req R)
    {
        if (R.Get("Device_System") == "") { return Fail("Device_System missing"); }
        var Entry = S.Add_Record("screenshot_init", Fields_Without_Secrets(R));
        Save();
        var Reply = Ok();
        Reply["Screenshot_Init_ID"] = Entry.ID;
        return Reply;
    }

    /// <summary>app_screenshot_upload.php: stores the PNG of form field App_Image_Screenshot_File under screenshots/ in the data folder.</summary>
    static Dictionary<string, object> Screenshot_Upload(Req R)
    {
        var Upload = R.Files?.GetFile("App_Image_Screenshot_File");
        if (Upload == null || Upload.Length == 0) { return Fail("App_Image_Screenshot_File missing"); }
        string Name = Regex.Replace(R.Get("Device_System") + "_" + R.Get("App_Image_Screenshot_Source") + "_" + R.Get("App_Image_Hash"), "[^A-Za-z0-9_.-]", "");
        string Folder = Path.Combine(Data_Dir, "screenshots");
        Directory.CreateDirectory(Folder);
        string File_Name = Name + "_" + (S.Counters.GetValueOrDefault("Record_screenshot") + 1) + ".png";
        using (var Target = File.Create(Path.Combine(Folder, File_Name)))
        {
            Upload.OpenReadStream().CopyTo(Target);
        }
        var Fields = Fields_Without_Secrets(R);
        Fields["Length"] = Upload.Length.ToString();
        S.Add_Record("screenshot", Fields, null, Path.Combine("screenshots", File_Name));
        Save();
        return Ok();
    }

    #endregion

    #region Sentry

    static string Sentry_Key(HttpContext C)
    {
        var Match = Regex.Match(C.Request.Headers["X-Sentry-Auth"].ToString() + "," + C.Request.QueryString, "sentry_key=([^,&\\s]+)");
        return Match.Success ? Match.Groups[1].Value : "";
    }

    /// <summary>An envelope: a header line (with event_id), then items, each a header line (type, length) and its payload.</summary>
    static Dictionary<string, object> Sentry_Envelope(HttpContext C, string Project, byte[] Body)
    {
        int Position = 0;
        string Next_Line()
        {
            int End = Array.IndexOf(Body, (byte)'\n', Position);
            if (End < 0) { End = Body.Length; }
            string Line = Encoding.UTF8.GetString(Body, Position, End - Position);
            Position = End + 1;
            return Line;
        }

        string Event_ID = "";
        var Types = new List<string>();
        try
        {
            Event_ID = JsonNode.Parse(Next_Line())?["event_id"]?.GetValue<string>() ?? "";
            while (Position < Body.Length)
            {
                string Item_Header = Next_Line();
                if (Item_Header.Trim() == "") { continue; }
                var Header = JsonNode.Parse(Item_Header);
                Types.Add(Header?["type"]?.GetValue<string>() ?? "");
                int Length = Header?["length"] != null ? Header["length"].GetValue<int>() : -1;
                if (Length >= 0) { Position = Math.Min(Body.Length, Position + Length + 1); }
                else { Next_Line(); }
            }
        }
        catch (Exception Ex)
        {
            Types.Add("unreadable: " + Ex.Message);
        }

        lock (Gate)
        {
            S.Add_Record("sentry", new Dictionary<string, string>
            {
                ["Project"] = Project,
                ["Sentry_Key"] = Sentry_Key(C),
                ["Event_ID"] = Event_ID,
                ["Item_Types"] = string.Join(",", Types),
            }, Encoding.UTF8.GetString(Body));
            Save();
        }
        return Event_ID == "" ? new Dictionary<string, object>() : new Dictionary<string, object> { ["id"] = Event_ID };
    }

    static Dictionary<string, object> Sentry_Store(HttpContext C, string Project, byte[] Body)
    {
        string Text = Encoding.UTF8.GetString(Body);
        string Event_ID;
        try { Event_ID = JsonNode.Parse(Text)?["event_id"]?.GetValue<string>() ?? ""; }
        catch (Exception) { Event_ID = ""; }
        if (Event_ID == "") { Event_ID = Guid.NewGuid().ToString("N"); }
        lock (Gate)
        {
            S.Add_Record("sentry", new Dictionary<string, string> { ["Project"] = Project, ["Sentry_Key"] = Sentry_Key(C), ["Event_ID"] = Event_ID, ["Item_Types"] = "event" }, Text);
            Save();
        }
        return new Dictionary<string, object> { ["id"] = Event_ID };
    }

    #endregion
}
