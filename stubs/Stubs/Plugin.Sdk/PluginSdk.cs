// Stand-in for the plug-in framework Plugin.Sdk: only the members this library calls.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// Marks a handler that the plug-in creates at start, before any event arrives.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrecreationAttribute : Attribute;
}

namespace Plugin.Sdk.Interfaces
{
    public interface IEventsHandler;

    public interface IExternalDataService
    {
        string? TryGetOrderExternalData(string key, IOrder order);
        void SetOrderExternalData(string key, string value, IOrder order);
    }

    public interface ILocalCacheService
    {
        T? Get<T>(string key);
        void Set<T>(string key, T value);
    }
}

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Keeps each order's external data in memory, by order id and key.
    /// </summary>
    public class ExternalDataService : IExternalDataService
    {
        private readonly ConcurrentDictionary<(Guid, string), string> _data = new();

        public string? TryGetOrderExternalData(string key, IOrder order) => _data.TryGetValue((order.Id, key), out var value) ? value : null;

        public void SetOrderExternalData(string key, string value, IOrder order) => _data[(order.Id, key)] = value;
    }

    /// <summary>
    /// Keeps values by key in one JSON file next to the assembly.
    /// </summary>
    public class LocalCacheService : ILocalCacheService
    {
        private static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(LocalCacheService).Assembly.Location)!, "LocalCache");
        private static readonly string FilePath = Path.Combine(Folder, "cache.json");
        private readonly object _lock = new();

        public void InitializeDataBase()
        {
            Directory.CreateDirectory(Folder);
            if (!File.Exists(FilePath))
            {
                File.WriteAllText(FilePath, "{}");
            }
        }

        public T? Get<T>(string key)
        {
            lock (_lock)
            {
                var value = JObject.Parse(File.ReadAllText(FilePath))[key];
                return value == null ? default : value.ToObject<T>();
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (_lock)
            {
                var data = JObject.Parse(File.ReadAllText(FilePath));
                data[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                File.WriteAllText(FilePath, data.ToString());
            }
        }
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class Extensions
    {
        public static TimeSpan Seconds(this int seconds) => TimeSpan.FromSeconds(seconds);

        /// <summary>
        /// Marks the logger's events so that an error tracker skips them.
        /// </summary>
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);

        public static T GetObjectFromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json)!;

        public static IObservable<T> WhereNotNull<T>(this IObservable<T?> source) where T : class => source.Where(item => item != null)!;
    }
}
