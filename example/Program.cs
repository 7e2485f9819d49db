// Does the panel's part, and no more: loads the plug-in with its settings, a console logger and the stand-in
// transport over the registrar stand-in, then calls the plug-in's methods as standard input asks, one a line:
// a method's name, a space, and its context as JSON.
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RealtimeRegister.StandIn;
using Renrelia.Hostpanel.Plugins.RealtimeRegister;

IConfiguration configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "settings.json"))
    .Build();
using ILoggerFactory loggers = LoggerFactory.Create(logging =>
    logging.AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace));
RealtimeRegisterStandIn registrar = RealtimeRegisterStandIn.Load(Path.Combine(AppContext.BaseDirectory, "registrar.json"));
RealtimeRegisterRegistrarPlugin plugin = new(configuration, loggers.CreateLogger<RealtimeRegisterRegistrarPlugin>(),
    new StandInPanelTransport(registrar));

JsonSerializerOptions json = new(JsonSerializerDefaults.Web)
{
    Converters = { new JsonStringEnumConverter() },
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
};
while (Console.ReadLine() is { } line)
{
    if (string.IsNullOrWhiteSpace(line))
    {
        continue;
    }

    string[] parts = line.Trim().Split(' ', 2);
    try
    {
        MethodInfo method = typeof(RealtimeRegisterRegistrarPlugin).GetMethod(parts[0]) is { } found
            && typeof(Task).IsAssignableFrom(found.ReturnType)
            ? found
            : throw new ArgumentException($"{parts[0]} is not a method of the plug-in.");
        ParameterInfo[] parameters = method.GetParameters();
        object?[] arguments = parameters.Length == 1
            ? [CancellationToken.None]
            : [JsonSerializer.Deserialize(parts.ElementAtOrDefault(1) ?? "", parameters[0].ParameterType, json), CancellationToken.None];
        Task task = (Task)method.Invoke(plugin, BindingFlags.DoNotWrapExceptions, null, arguments, null)!;
        await task;
        Console.WriteLine($"{parts[0]} {JsonSerializer.Serialize(task.GetType().GetProperty("Result")!.GetValue(task), json)}");
    }
    catch (Exception exception)
    {
        Console.WriteLine($"{parts[0]} error: {exception.Message}");
    }
}
