// Stand-in records server: logins, accounts, project lists, project configurations with their logo,
// and record submissions, kept in a data folder. Bound to 127.0.0.1 only.
using System.Text.Json;
using System.Text.Json.Nodes;

// Runs a small ASP.NET Core records server on 127.0.0.1. It takes the port and the data folder
// from a command-line flag, then an environment variable, then a default, and copies
// SampleData/accounts.json into the data folder on first run. Login, registration, project listing
// and submission reread accounts.json on each call, and registration writes it back under one
// lock. Project configurations come from SampleData/projects with their URLs rewritten to the
// requesting host, and each submission is stored as record.json plus its uploaded files under
// records/<project>/<uuid>.
var port = Setting("--port", "CALDANO_SERVER_PORT", "5080");
var data = Directory.CreateDirectory(Setting("--data", "CALDANO_SERVER_DATA", "server-data")).FullName;
var sample = Path.Combine(AppContext.BaseDirectory, "SampleData");
var accountsFile = Path.Combine(data, "accounts.json");
if (!File.Exists(accountsFile)) File.Copy(Path.Combine(sample, "accounts.json"), accountsFile);
var gate = new object();

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

app.MapPost("/mobile/login", (HttpRequest req) =>
{
    var form = req.Form;
    var account = Accounts().FirstOrDefault(a => a.username == form["username"]);
    if (account == null || account.password != form["password"])
        return Results.Json(new { error = "The username or password is incorrect." });
    return Results.Json(new { account.username, account.email, account.apikey, configuration_url = Base(req) + "/projects/" + account.project + "/configuration" });
});

app.MapPost("/register", (HttpRequest req) =>
{
    var f = req.Form;
    string[] needed = { "first", "last", "email", "confirm_email", "username", "password", "confirm_password" };
    string error = null;
    if (needed.Any(k => string.IsNullOrWhiteSpace(f[k]))) error = "Please fill in every field.";
    else if (f["email"] != f["confirm_email"]) error = "The email addresses do not match.";
    else if (f["password"] != f["confirm_password"]) error = "The passwords do not match.";
    else if (f["agree"] != "1") error = "You must agree to the Terms of Use.";
    lock (gate)
    {
        var accounts = Accounts();
        if (error == null && accounts.Any(a => a.username == f["username"])) error = "That username is taken.";
        if (error != null) return Results.Json(new { success = false, error });
        accounts.Add(new Account { username = f["username"], email = f["email"], password = f["password"], apikey = Guid.NewGuid().ToString("N"), project = "wildlife" });
        File.WriteAllText(accountsFile, JsonSerializer.Serialize(accounts));
    }
    return Results.Json(new { success = true, message = "Your account has been created." });
});

app.MapPost("/mobile/projects", (HttpRequest req) =>
{
    if (Authorized(req.Form) == null) return Results.Json(new { error = "Unknown user or API key." }, statusCode: 401);
    return Results.Json(Directory.GetFiles(Path.Combine(sample, "projects"), "*.json").Select(file =>
    {
        var config = Configuration(req, Path.GetFileNameWithoutExtension(file));
        return new { name = (string)config["name"], description = (string)config["description"], configuration_url = (string)config["configuration_url"], submission_url = (string)config["submission_url"] };
    }));
});

app.MapGet("/projects/{id}/configuration", (HttpRequest req, string id) =>
    File.Exists(ProjectFile(id)) ? Results.Text(Configuration(req, id).ToJsonString(), "application/json") : Results.NotFound());

// A blank placeholder logo: a 1x1 white PNG.
app.MapGet("/projects/{id}/logo.png", (string id) => Results.Bytes(Convert.FromBase64String(
    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"), "image/png"));

app.MapPost("/projects/{id}/submit", async (HttpRequest req, string id) =>
{
    var form = await req.ReadFormAsync();
    if (!File.Exists(ProjectFile(id))) return Results.Json(new { error = 1, message = "Unknown project." });
    if (Authorized(form) == null) return Results.Json(new { error = 2, message = "Unknown user or API key." });
    string uuid = form["uuid"];
    if (string.IsNullOrEmpty(uuid) || uuid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || uuid.Contains(".."))
        return Results.Json(new { error = 3, message = "The record has no valid uuid." });
    var folder = Directory.CreateDirectory(Path.Combine(data, "records", id, uuid)).FullName;
    var fields = form.Keys.Where(k => k != "apikey").ToDictionary(k => k, k => (string)form[k]);
    foreach (var file in form.Files)
    {
        var name = file.Name + "-" + Path.GetFileName(file.FileName);
        using (var stream = File.Create(Path.Combine(folder, name))) await file.CopyToAsync(stream);
        fields[file.Name] = name;
    }
    File.WriteAllText(Path.Combine(folder, "record.json"), JsonSerializer.Serialize(fields));
    return Results.Json(new { id = id + "/" + uuid, uuid, error = 0, message = "Record received." });
});

app.Run("http://127.0.0.1:" + port);

string Setting(string flag, string env, string fallback)
{
    var args = Environment.GetCommandLineArgs();
    var i = Array.IndexOf(args, flag);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env) ?? fallback;
}

List<Account> Accounts() => JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(accountsFile));

Account Authorized(IFormCollection form) =>
    Accounts().FirstOrDefault(a => a.username == form["username"] && !string.IsNullOrEmpty(form["apikey"]) && (a.apikey == form["apikey"] || a.password == form["apikey"]));

string Base(HttpRequest req) => req.Scheme + "://" + req.Host;

string ProjectFile(string id) => Path.Combine(sample, "projects", Path.GetFileName(id) + ".json");

JsonNode Configuration(HttpRequest req, string id)
{
    var config = JsonNode.Parse(File.ReadAllText(ProjectFile(id)));
    config["configuration_url"] = Base(req) + "/projects/" + id + "/configuration";
    config["submission_url"] = Base(req) + "/projects/" + id + "/submit";
    if (config["logo"] != null) config["logo"] = Base(req) + "/projects/" + id + "/logo.png";
    return config;
}

class Account
{
    public string username { get; set; }
    public string email { get; set; }
    public string password { get; set; }
    public string apikey { get; set; }
    public string project { get; set; }
}
