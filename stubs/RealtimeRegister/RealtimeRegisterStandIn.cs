// Stand-in for the Realtime Register API, which can't be reached from here. It answers the plug-in's calls in
// process, as the handler behind the panel's HttpClient, from state it keeps: accounts and their credit, contacts,
// domains with their zones, and incoming transfer processes. Its starting data is registrar.json beside it.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RealtimeRegister.StandIn;

public sealed class RealtimeRegisterStandIn : HttpMessageHandler
{
    private const string Lock = "CLIENT_TRANSFER_PROHIBITED";
    private const string CodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

    private readonly object _gate = new();
    private readonly Data _data;
    /// <summary>
    /// Contacts, domains and transfer processes live only in these in-memory collections, so
    /// whatever the plug-in creates or changes is gone when the process ends, whereas the real
    /// registrar keeps it.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, JsonNode>> _contacts = [];
    private readonly Dictionary<string, Domain> _domains = [];
    private readonly List<Process> _processes = [];

    private RealtimeRegisterStandIn(Data data)
    {
        _data = data;
        foreach (Account account in data.Accounts)
        {
            _contacts[account.Customer] = [];
        }
    }

    /// <summary>The stand-in with the starting data of a file in registrar.json's format.</summary>
    public static RealtimeRegisterStandIn Load(string path) =>
        new(JsonSerializer.Deserialize<Data>(File.ReadAllText(path), JsonSerializerOptions.Web)
            ?? throw new InvalidDataException($"{path} holds no data."));

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        JsonNode? body = request.Content is null ? null : JsonNode.Parse(await request.Content.ReadAsStringAsync(ct));
        string[] path = request.RequestUri!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        (HttpStatusCode status, object? answer) result;
        lock (_gate)
        {
            Account? account = _data.Accounts.FirstOrDefault(a => request.Headers.Authorization is { Scheme: "ApiKey" } key && key.Parameter == a.ApiKey);
            result = account is null ? Error(HttpStatusCode.Unauthorized, "AuthenticationError") : Route(account, request.Method.Method, path, body);
        }

        HttpResponseMessage response = new(result.status) { RequestMessage = request };
        if (result.answer is not null)
        {
            response.Content = new StringContent(JsonSerializer.Serialize(result.answer), Encoding.UTF8, "application/json");
        }

        return response;
    }

    private (HttpStatusCode, object?) Route(Account account, string method, string[] path, JsonNode? body) => (method, path) switch
    {
        ("GET", ["v2", "customers", var customer, "credit"]) => Own(account, customer) ?? Ok(new { amount = account.Credit, currency = _data.Currency }),
        ("GET", ["v2", "customers", var customer, "contacts", var handle]) => Own(account, customer)
            ?? (_contacts[customer].TryGetValue(handle, out JsonNode? contact) ? Ok(contact) : Missing()),
        ("POST", ["v2", "customers", var customer, "contacts", var handle]) => Own(account, customer) ?? CreateContact(customer, handle, body!),
        ("GET", ["v2", "domains", var name, "check"]) => Check(name),
        ("GET", ["v2", "domains", var name]) => Held(account, name) is { } domain ? Ok(Wire(domain)) : Missing(),
        ("POST", ["v2", "domains", var name]) => Own(account, (string?)body!["Customer"]) ?? Register(account, name, body!),
        ("POST", ["v2", "domains", var name, "renew"]) => Held(account, name) is { } domain ? Renew(account, domain, (int)body!["period"]!) : Missing(),
        ("POST", ["v2", "domains", var name, "update"]) => Held(account, name) is { } domain ? Update(account, domain, body!) : Missing(),
        ("GET", ["v2", "domains", var name, "zone"]) => Held(account, name) is { } domain ? Ok(new { records = domain.Zone }) : Missing(),
        ("POST", ["v2", "domains", var name, "zone", "update"]) => Held(account, name) is { } domain ? ReplaceZone(domain, body!) : Missing(),
        ("GET", ["v2", "domains", var name, "transfer"]) =>
            _processes.LastOrDefault(p => p.Domain == name && p.Customer == account.Customer) is { } process ? Ok(Wire(process)) : Missing(),
        ("POST", ["v2", "domains", var name, "transfer"]) => Own(account, (string?)body!["customer"]) ?? Transfer(account, name, body!),
        ("DELETE", ["v2", "processes", var id]) => Cancel(account, id),
        _ => Missing(),
    };

    private (HttpStatusCode, object?) CreateContact(string customer, string handle, JsonNode contact)
    {
        if (!_contacts[customer].TryAdd(handle, contact.DeepClone()))
        {
            return Error(HttpStatusCode.BadRequest, "ObjectExists");
        }

        return (HttpStatusCode.Created, null);
    }

    private (HttpStatusCode, object?) Check(string name)
    {
        if (!_data.Tlds.TryGetValue(TldOf(name), out long price))
        {
            return Error(HttpStatusCode.BadRequest, "UnsupportedTld");
        }

        // Availability is judged only from this handler's own domains and the starting data, not
        // by asking the domain's registry as a real availability check does.
        bool available = !_domains.ContainsKey(name) && !_data.HeldElsewhere.ContainsKey(name);
        Premium? premium = _data.Premium.GetValueOrDefault(name);
        return Ok(new
        {
            available,
            premium = premium is not null,
            currency = _data.Currency,
            price = premium?.Price ?? price,
            renewPrice = premium?.RenewPrice ?? price,
        });
    }

    private (HttpStatusCode, object?) Register(Account account, string name, JsonNode body)
    {
        if (!_data.Tlds.TryGetValue(TldOf(name), out long price))
        {
            return Error(HttpStatusCode.BadRequest, "UnsupportedTld");
        }

        if (_domains.ContainsKey(name) || _data.HeldElsewhere.ContainsKey(name))
        {
            return Error(HttpStatusCode.BadRequest, "ObjectExists");
        }

        int months = (int)body["Period"]!;
        if (MissingContact(account, body, "Registrant", "Contacts") is { } missing)
        {
            return missing;
        }

        if (Charge(account, (_data.Premium.GetValueOrDefault(name)?.Price ?? price) * months / 12) is { } refused)
        {
            return refused;
        }

        Domain domain = new(name, account.Customer)
        {
            Expiry = Now().AddMonths(months),
            AutoRenew = (bool?)body["AutoRenew"] ?? false,
            Privacy = (bool?)body["PrivacyProtect"] ?? false,
            Ns = Strings(body["Ns"]),
        };
        SetContacts(domain, body, "Registrant", "Contacts");
        _domains[name] = domain;
        return (HttpStatusCode.Created, new { domainName = name, expiryDate = domain.Expiry });
    }

    private (HttpStatusCode, object?) Renew(Account account, Domain domain, int months)
    {
        long price = _data.Premium.GetValueOrDefault(domain.Name)?.RenewPrice ?? _data.Tlds[TldOf(domain.Name)];
        if (Charge(account, price * months / 12) is { } refused)
        {
            return refused;
        }

        domain.Expiry = domain.Expiry.AddMonths(months);
        return Ok(new { domainName = domain.Name, expiryDate = domain.Expiry });
    }

    private (HttpStatusCode, object?) Update(Account account, Domain domain, JsonNode body)
    {
        if (MissingContact(account, body, "Registrant", "Contacts") is { } missing)
        {
            return missing;
        }

        domain.Ns = body["Ns"] is { } ns ? Strings(ns) : domain.Ns;
        domain.Statuses = body["Status"] is { } statuses ? Strings(statuses) : domain.Statuses;
        domain.AutoRenew = (bool?)body["AutoRenew"] ?? domain.AutoRenew;
        domain.Privacy = (bool?)body["PrivacyProtect"] ?? domain.Privacy;
        SetContacts(domain, body, "Registrant", "Contacts");
        return (HttpStatusCode.NoContent, null);
    }

    private static (HttpStatusCode, object?) ReplaceZone(Domain domain, JsonNode body)
    {
        domain.Zone = body["records"]!.AsArray().DeepClone().AsArray();
        return (HttpStatusCode.NoContent, null);
    }

    private (HttpStatusCode, object?) Transfer(Account account, string name, JsonNode body)
    {
        if (Held(account, name) is not null || _processes.Any(p => p.Domain == name && p.Status == "pending"))
        {
            return Error(HttpStatusCode.BadRequest, "ObjectExists");
        }

        // Whether a domain is held at another registrar, and the code that moves it, come only
        // from HeldElsewhere in the starting data, whereas a real transfer's code is checked by
        // the domain's registry.
        if (!_data.HeldElsewhere.TryGetValue(name, out string? code))
        {
            return Error(HttpStatusCode.BadRequest, "ObjectStatusProhibitsOperation");
        }

        if ((string?)body["authcode"] != code)
        {
            return Error(HttpStatusCode.BadRequest, "AuthCodeInvalidError");
        }

        if (MissingContact(account, body, "registrant", "contacts") is { } missing)
        {
            return missing;
        }

        // A process here leaves pending only by being cancelled: nothing completes it or moves the
        // domain into _domains, whereas a real incoming transfer finishes or fails on its own in
        // time.
        Process process = new(_processes.Count + 1, name, account.Customer);
        _processes.Add(process);
        return (HttpStatusCode.Accepted, Wire(process));
    }

    private (HttpStatusCode, object?) Cancel(Account account, string id)
    {
        Process? process = _processes.FirstOrDefault(p => p.Id.ToString() == id && p.Customer == account.Customer);
        if (process is null)
        {
            return Missing();
        }

        if (process.Status != "pending")
        {
            return Error(HttpStatusCode.BadRequest, "ObjectStatusProhibitsOperation");
        }

        process.Status = "cancelled";
        return (HttpStatusCode.NoContent, null);
    }

    private Domain? Held(Account account, string name) =>
        _domains.GetValueOrDefault(name) is { } domain && domain.Customer == account.Customer ? domain : null;

    /// <summary>A refusal when a registrant or role contact the body names is not one of the account's contacts.</summary>
    private (HttpStatusCode, object?)? MissingContact(Account account, JsonNode body, string registrant, string contacts)
    {
        IEnumerable<string?> handles = (body[contacts]?.AsArray() ?? []).Select(c => (string?)c!["Handle"]).Append((string?)body[registrant]);
        return handles.Any(h => h is not null && !_contacts[account.Customer].ContainsKey(h))
            ? Error(HttpStatusCode.BadRequest, "ObjectDoesNotExist")
            : null;
    }

    private static void SetContacts(Domain domain, JsonNode body, string registrant, string contacts)
    {
        domain.Registrant = (string?)body[registrant] ?? domain.Registrant;
        domain.Contacts = body[contacts]?.AsArray().DeepClone().AsArray() ?? domain.Contacts;
    }

    private static (HttpStatusCode, object?)? Charge(Account account, long cents)
    {
        if (account.Credit < cents)
        {
            return Error(HttpStatusCode.BadRequest, "InsufficientCreditException");
        }

        account.Credit -= cents;
        return null;
    }

    private static (HttpStatusCode, object?)? Own(Account account, string? customer) =>
        customer == account.Customer ? null : Error(HttpStatusCode.Forbidden, "AccessDenied");

    private static object Wire(Domain domain) => new
    {
        DomainName = domain.Name,
        domain.Registrant,
        PrivacyProtect = domain.Privacy,
        Status = domain.Statuses,
        Authcode = domain.AuthCode,
        domain.AutoRenew,
        domain.Ns,
        ExpiryDate = domain.Expiry,
        domain.Contacts,
    };

    private static object Wire(Process process) => new
    {
        domainName = process.Domain,
        status = process.Status,
        type = "IN",
        processId = process.Id,
    };

    private static List<string> Strings(JsonNode? node) => node?.AsArray().Select(n => (string)n!).ToList() ?? [];

    private static string TldOf(string name) => name[(name.IndexOf('.') + 1)..];

    private static DateTimeOffset Now()
    {
        DateTimeOffset now = DateTimeOffset.UtcNow;
        return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
    }

    private static (HttpStatusCode, object?) Ok(object? answer) => (HttpStatusCode.OK, answer);

    private static (HttpStatusCode, object?) Missing() => Error(HttpStatusCode.NotFound, "ObjectDoesNotExist");

    private static (HttpStatusCode, object?) Error(HttpStatusCode status, string type) => (status, new { Type = type });

    private sealed record Data(string Currency, List<Account> Accounts, Dictionary<string, long> Tlds,
        Dictionary<string, Premium> Premium, Dictionary<string, string> HeldElsewhere);

    private sealed record Premium(long Price, long RenewPrice);

    private sealed class Account(string customer, string apiKey, long credit)
    {
        public string Customer { get; } = customer;
        public string ApiKey { get; } = apiKey;
        public long Credit { get; set; } = credit;
    }

    private sealed class Domain(string name, string customer)
    {
        public string Name { get; } = name;
        public string Customer { get; } = customer;
        public string? Registrant { get; set; }
        public JsonArray Contacts { get; set; } = [];
        public List<string> Ns { get; set; } = [];
        public List<string> Statuses { get; set; } = [Lock];
        public bool AutoRenew { get; set; }
        public bool Privacy { get; set; }
        public string AuthCode { get; } = RandomNumberGenerator.GetString(CodeCharacters, 16);
        public DateTimeOffset Expiry { get; set; }
        public JsonArray Zone { get; set; } = [];
    }

    private sealed class Process(long id, string domain, string customer)
    {
        public long Id { get; } = id;
        public string Domain { get; } = domain;
        public string Customer { get; } = customer;
        public string Status { get; set; } = "pending";
    }
}
