// Stand-in, for running and testing the app on this machine, for two things that cannot be had
// here: the fax service's REST API (OAuth/Token, api/...) and the MFP's local device API
// (mfpcommon, mfpscan, mfpprint). Users, address books, cover pages and the MFP's settings come
// from data.json; tokens, uploads and messages are kept in memory. The MFP "scans" glass.pdf and
// keeps what it "prints" in printed/.
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

var data = JsonNode.Parse(File.ReadAllText("data.json"));
var users = data["users"].AsArray();
var tokens = new Dictionary<string, (JsonNode User, DateTime Expires)>();
var bound = new Dictionary<string, JsonNode>();
var uploads = new Dictionary<string, byte[]>();
var messages = new List<Fax>();
var gate = new SemaphoreSlim(1);
var http = new HttpClient();
var builder = WebApplication.CreateBuilder(args);
// Names as the app's models spell them.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

JsonNode Caller(HttpContext c) => tokens.GetValueOrDefault(c.Request.Headers.Authorization.ToString().Replace("Bearer ", "")) is var (user, expires) && expires > DateTime.Now ? user : null;
string Field(HttpContext c, string name) => c.Request.Form[name];
IResult Success(object result) => Results.Json(new { Status = "Success", Message = "", Data = result });
IResult Error(string message) => Results.Json(new { Status = "Error", Message = message });
IResult Paged(HttpContext c, IEnumerable<object> all)
{
    int max = int.Parse(Field(c, "MaxResult")), page = int.Parse(Field(c, "Page"));
    var list = all.ToList();
    return Success(new { Records = list.Skip(max * (page - 1)).Take(max), Pagination = new { Page = page, PerPage = max, Total = list.Count, HasMorePage = list.Count > max * page } });
}
object Book(JsonNode book) => new { AddressBookID = (string)book["AddressBookID"], AddressBookName = (string)book["AddressBookName"] };
JsonArray Contacts(JsonNode books, HttpContext c) => books.AsArray().First(b => (string)b["AddressBookID"] == Field(c, "AddressBookID"))["Contacts"].AsArray();
bool Found(HttpContext c, params IEnumerable<JsonNode> fields) => fields.Any(f => ((string)f ?? "").Contains(Field(c, "Search") ?? "", StringComparison.OrdinalIgnoreCase));
string Digits(JsonNode fax) => Regex.Replace((string)fax ?? "", @"\D", "");
Fax Own(HttpContext c) => messages.FirstOrDefault(m => m.To == Caller(c) && m.MessageID == Field(c, "MessageID"));
async Task<JsonNode> Job(HttpContext c)
{
    var job = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
    return (string)job["ApiKey"] == (string)data["mfp"]["apiKey"] ? job : null;
}
string NewId() => Guid.NewGuid().ToString("N");

app.Use(async (c, next) =>
{
    c.Response.Headers.AccessControlAllowOrigin = "*";
    // The MFP's calls wait on the app, which may call the fax service meanwhile.
    if (c.Request.Path.Value.StartsWith("/mfp"))
    {
        await next();
        return;
    }
    await gate.WaitAsync();
    try
    {
        if (c.Request.Path.StartsWithSegments("/api") && c.Request.Path != "/api/message/image" && Caller(c) == null)
        {
            c.Response.StatusCode = 401;
            return;
        }
        await next();
    }
    finally
    {
        gate.Release();
    }
});

app.MapPost("/OAuth/Token", (HttpContext c) =>
{
    var user = Field(c, "grant_type") switch
    {
        "password" => users.FirstOrDefault(u => (string)u["Username"] == Field(c, "username") && (string)u["Password"] == Field(c, "password")),
        "mfp" => bound.GetValueOrDefault(Field(c, "mfpAuthID") ?? ""),
        _ => null
    };
    if (user == null)
    {
        return Results.BadRequest(new { error = "invalid_grant" });
    }
    var token = NewId();
    var lifetime = (int?)user["TokenLifetime"] ?? 3600;
    tokens[token] = (user, DateTime.Now.AddSeconds(lifetime));
    return Results.Json(new { access_token = token, token_type = "bearer", expires_in = lifetime });
});
app.MapPost("/api/mfp", (HttpContext c) =>
{
    bound[Field(c, "mfpAuthID")] = Caller(c);
    return Success(null);
});
app.MapPost("/api/user/details", (HttpContext c) => Success(new { DisplayName = (string)Caller(c)["DisplayName"], CompanyName = (string)Caller(c)["CompanyName"] }));
app.MapGet("/api/document/coverpage", () => Success(data["coverPages"]));
app.MapPost("/api/addressbook/list", (HttpContext c) => Paged(c, Caller(c)["Books"].AsArray().Select(Book)));
app.MapPost("/api/mfp/addressbook", (HttpContext c) => Paged(c, data["domainBooks"].AsArray().Where(b => (string)b["AddressBookType"] == Field(c, "AddressBookType")).Select(Book)));
app.MapPost("/api/contact/list", (HttpContext c) => Paged(c, Contacts(Caller(c)["Books"], c).Where(x =>
{
    var addresses = x["AddressList"].AsArray();
    return addresses.Any(a => (string)a["AddrType"] == Field(c, "AddrType1") || (string)a["AddrType"] == Field(c, "AddrType2"))
        && Found(c, addresses.Select(a => a["Address"]).Append(x["DisplayName"]).Append(x["CompanyName"]));
})));
app.MapPost("/api/mfp/contact", (HttpContext c) => Paged(c, Contacts(data["domainBooks"], c).Where(x =>
    Field(c, "AddressType").Split("||").Contains((string)x["AddrType"]) && Found(c, x["DisplayName"], x["CompanyName"], x["Address"]))));
app.MapPost("/api/upload", (HttpContext c) =>
{
    var file = c.Request.Form.Files["myFile"];
    if (file == null || file.Length == 0)
    {
        return Error("The file is empty.");
    }
    var name = NewId() + Path.GetExtension(file.FileName);
    using var stream = new MemoryStream();
    file.CopyTo(stream);
    uploads[name] = stream.ToArray();
    return Success(new[] { new { FileName = name } });
});
app.MapPost("/api/message/send", async (HttpContext c) =>
{
    var message = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
    var recipients = message["Recipients"]?.AsArray() ?? [];
    var documents = message["Documents"]?.AsArray() ?? [];
    var file = (string)documents.LastOrDefault(d => !(bool)d["IsMerge"])?["Name"];
    if (recipients.Count == 0 || file == null || !uploads.ContainsKey(file))
    {
        return Error("A message needs recipients and an uploaded file.");
    }
    var id = NewId();
    var sender = new[] { message["FaxOptions"]?["DisplayName"], message["Sender"]?["DisplayName"] }.Select(n => (string)n).FirstOrDefault(n => !string.IsNullOrEmpty(n));
    foreach (var user in users.Where(u => recipients.Any(r => Digits(r["Address"]) == Digits(u["Fax"]))))
    {
        messages.Add(new Fax(id, user, sender, DateTime.Now.ToString("yyyyMMdd.HHmmss"), documents.Count, uploads[file]));
    }
    return Success(new { MessageID = id });
});
app.MapPost("/api/message/list", (HttpContext c) =>
{
    var inbox = messages.Where(m => m.To == Caller(c));
    return Paged(c, Field(c, "SortDescending") == "True" ? inbox.Reverse() : inbox);
});
app.MapPost("/api/message/details", (HttpContext c) => Own(c) is Fax m ? Success(m) : Error("No such message."));
app.MapPost("/api/message/download", (HttpContext c) => Own(c) is Fax m ? Results.Bytes(m.Bytes, "application/pdf") : Results.NotFound());
// A renderer is not rebuilt: every thumbnail is the same blank PNG.
app.MapGet("/api/message/image", () => Results.Bytes(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEANl9ngAAAAABJRU5ErkJggg=="), "image/png"));

app.MapPost("/mfpcommon/GetLoginUser", async (HttpContext c) => await Job(c) == null ? Results.StatusCode(403) : Results.Json(new { UserID = (string)data["mfp"]["loginUser"] }));
app.MapPost("/mfpscan/ExecuteJob", async (HttpContext c) =>
{
    var job = await Job(c);
    if (job == null)
    {
        return Results.StatusCode(403);
    }
    var form = new MultipartFormDataContent { { new ByteArrayContent(File.ReadAllBytes("glass.pdf")), "file", (string)job["FileName"] } };
    var answer = await http.PostAsync((string)job["UploadUrl"], form);
    return answer.IsSuccessStatusCode ? Results.Json(new { JobID = NewId() }) : Results.StatusCode(502);
});
app.MapPost("/mfpprint/ExecuteJob", async (HttpContext c) =>
{
    var job = await Job(c);
    if (job == null)
    {
        return Results.StatusCode(403);
    }
    var url = new Uri((string)job["FileUrl"]);
    var bytes = await http.GetByteArrayAsync(url);
    if (bytes.Length == 0)
    {
        return Results.StatusCode(502);
    }
    Directory.CreateDirectory("printed");
    File.WriteAllBytes(Path.Combine("printed", Path.GetFileName(url.LocalPath)), bytes);
    return Results.Json(new { JobID = NewId() });
});

app.Run();

record Fax(string MessageID, [property: JsonIgnore] JsonNode To, string Sender, string Date, int Pages, [property: JsonIgnore] byte[] Bytes);
