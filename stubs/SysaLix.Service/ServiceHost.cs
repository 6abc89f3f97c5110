// Stand-in for the maker's SysaLix.Service host (absent): finds providers by attribute, keeps the
// container items under the meta folder and their config data under the data folder, runs each
// service's DoWork on its own thread, and stops the running services when the program ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using SysaLix.Common;

namespace SysaLix.Service
{
    public class ContainerMessageEventArgs : EventArgs
    {
        public ContainerMessageEventArgs(ContainerItem source, LogMessage message) { Source = source; Message = message; }
        public ContainerItem Source { get; }
        public LogMessage Message { get; }
    }

    /// <summary>One configured service: its name, provider, role bindings and running instance.</summary>
    public class ContainerItem
    {
        readonly object _lock = new object();
        CancellationTokenSource _cts;
        Thread _thread;
        ServiceState _state;

        public string Name { get; set; }
        public string ProviderName { get; set; }
        public bool AutoStart { get; set; } = true;
        /// <summary>Role slot id → name of the container item that fills it.</summary>
        public Dictionary<string, string> Dependencies { get; set; } = new Dictionary<string, string>();

        [JsonIgnore] public ServiceContainer Container { get; internal set; }
        [JsonIgnore] public IServiceComponent ServiceInstance { get; internal set; }
        [JsonIgnore] public ServiceState State { get => _state; }
        [JsonIgnore] public IActionResult LastResult { get; private set; }

        internal void SetState(ServiceState state)
        {
            lock (_lock)
            {
                _state = state;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Waits up to ms milliseconds for the state; true when it is reached.</summary>
        public bool WaitingForStatus(ServiceState state, int ms)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            lock (_lock)
            {
                while (_state != state)
                {
                    var left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero) return false;
                    Monitor.Wait(_lock, left);
                }
                return true;
            }
        }

        public IActionResult Start()
        {
            if (ServiceInstance == null) return new ActionResult(-1, $"服务[{Name}]未创建");
            if (_thread != null && _thread.IsAlive) return ActionResult.OK;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            SetState(ServiceState.Starting);
            var context = new ServiceContext(this);
            _thread = new Thread(() =>
            {
                IActionResult result;
                try { result = ServiceInstance.DoWork(context, token); }
                catch (Exception ex) { result = new ActionResult(-1, ex); }
                LastResult = result;
                if (result != null && !result.Success)
                    Container.OnMessage(this, new LogMessage($"服务退出：{result.Message}", MessageLevel.Error));
                SetState(ServiceState.Stopped);
            }) { IsBackground = true, Name = Name };
            _thread.Start();
            return ActionResult.OK;
        }

        public IActionResult Stop(int timeout = 5000)
        {
            if (_thread == null) return ActionResult.OK;
            SetState(ServiceState.Stopping);
            _cts.Cancel();
            if (!_thread.Join(timeout)) return new ActionResult(-1, $"服务[{Name}]停止超时");
            _thread = null;
            SetState(ServiceState.Stopped);
            return ActionResult.OK;
        }
    }

    public class ServiceContainer
    {
        readonly List<ContainerItem> _items = new List<ContainerItem>();

        public IEnumerable<ContainerItem> Items => _items.ToArray();

        public event EventHandler<ContainerMessageEventArgs> Message;

        public ContainerItem Find(string name) => _items.FirstOrDefault(d => d.Name == name);

        internal void Add(ContainerItem item) { item.Container = this; _items.Add(item); }

        internal void Remove(ContainerItem item) { _items.Remove(item); }

        internal void OnMessage(ContainerItem source, LogMessage message) => Message?.Invoke(this, new ContainerMessageEventArgs(source, message));
    }

    public interface IServiceManager
    {
        event EventHandler<LogMessage> Message;
        ServiceContainer Container { get; }
        /// <summary>Provider names found by the discoverer.</summary>
        IEnumerable<string> Providers { get; }
        IActionResult Restore();
        IActionResult AutoStart();
        IActionResult<ContainerItem> Create(string providerName, string name);
        IActionResult Delete(ContainerItem item);
        IActionResult Save(ContainerItem item);
    }

    public class ServiceHostBuilder
    {
        bool _builtin;
        string _metaPath = "Services";
        string _dataPath = Path.Combine("Data", "Services");

        public ServiceHostBuilder UseBuiltinDiscoverer() { _builtin = true; return this; }
        public ServiceHostBuilder UseLocalMetaStorage(string path) { _metaPath = path; return this; }
        public ServiceHostBuilder UseLocalDataStorage(string path) { _dataPath = path; return this; }
        public IServiceManager Build() => new ServiceManager(_builtin, _metaPath, _dataPath);
    }

    class ServiceManager : IServiceManager
    {
        readonly bool _builtin;
        readonly string _metaPath, _dataPath;
        Dictionary<string, ServiceProvider> _providers;

        public ServiceManager(bool builtin, string metaPath, string dataPath)
        {
            _builtin = builtin; _metaPath = metaPath; _dataPath = dataPath;
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { foreach (var item in Container.Items.Reverse()) item.Stop(); };
        }

        public event EventHandler<LogMessage> Message;
        public ServiceContainer Container { get; } = new ServiceContainer();
        public IEnumerable<string> Providers => Discover().Keys;

        /// <summary>
        /// Every non-abstract ServiceProvider with a [ServiceProvider] name in the assemblies beside
        /// the program (loaded here, as the program may not have used them yet) and those loaded.
        /// </summary>
        Dictionary<string, ServiceProvider> Discover()
        {
            if (_providers != null || !_builtin) return _providers ??= new Dictionary<string, ServiceProvider>();
            _providers = new Dictionary<string, ServiceProvider>();
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                try { Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                catch (BadImageFormatException) { }
                catch (FileLoadException) { }
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types.Where(t => !t.IsAbstract))
                {
                    var attr = t.GetCustomAttribute<ServiceProviderAttribute>();
                    if (attr != null && typeof(ServiceProvider).IsAssignableFrom(t) && !_providers.ContainsKey(attr.Name))
                        _providers[attr.Name] = (ServiceProvider)Activator.CreateInstance(t);
                }
            }
            return _providers;
        }

        string DataFile(ContainerItem item) => Path.Combine(_dataPath, item.Name + ".json");

        void Output(string text, MessageLevel level) => Message?.Invoke(this, new LogMessage(text, level));

        IActionResult Instantiate(ContainerItem item)
        {
            if (!Discover().TryGetValue(item.ProviderName ?? "", out var provider))
                return new ActionResult(-1, $"未找到服务提供器[{item.ProviderName}]");
            var created = provider.CreateInstance(item);
            if (!created.Success) return created;
            item.ServiceInstance = created.Data;
            if (item.ServiceInstance is IConfigurable configurable && File.Exists(DataFile(item)))
            {
                JsonConvert.PopulateObject(File.ReadAllText(DataFile(item)), configurable.GetConfigData());
                configurable.ApplyConfigData();
            }
            return ActionResult.OK;
        }

        public IActionResult Restore()
        {
            if (!Directory.Exists(_metaPath)) return ActionResult.OK;
            foreach (var file in Directory.GetFiles(_metaPath, "*.json").OrderBy(f => f))
            {
                var item = JsonConvert.DeserializeObject<ContainerItem>(File.ReadAllText(file));
                if (item == null || Container.Find(item.Name) != null) continue;
                Container.Add(item);
                var result = Instantiate(item);
                Output(result.Success ? $"已加载服务[{item.Name}]" : $"加载服务[{item.Name}]失败：{result.Message}",
                    result.Success ? MessageLevel.Information : MessageLevel.Error);
            }
            return ActionResult.OK;
        }

        public IActionResult AutoStart()
        {
            foreach (var item in Container.Items.Where(d => d.AutoStart && d.ServiceInstance != null))
            {
                item.Start();
                Output($"已启动服务[{item.Name}]", MessageLevel.Information);
            }
            return ActionResult.OK;
        }

        public IActionResult<ContainerItem> Create(string providerName, string name)
        {
            if (string.IsNullOrWhiteSpace(name) || Container.Find(name) != null)
                return new ActionResult<ContainerItem>(-1, $"服务名称[{name}]无效或重复");
            var item = new ContainerItem { Name = name, ProviderName = providerName };
            var result = Instantiate(item);
            if (!result.Success) return new ActionResult<ContainerItem>(result.Code, result.Message);
            Container.Add(item);
            Save(item);
            return new ActionResult<ContainerItem>(item);
        }

        public IActionResult Delete(ContainerItem item)
        {
            item.Stop();
            item.ServiceInstance?.Dispose();
            Container.Remove(item);
            File.Delete(Path.Combine(_metaPath, item.Name + ".json"));
            File.Delete(DataFile(item));
            return ActionResult.OK;
        }

        /// <summary>Writes the item's meta file and, for a configurable service, its config data.</summary>
        public IActionResult Save(ContainerItem item)
        {
            Directory.CreateDirectory(_metaPath);
            File.WriteAllText(Path.Combine(_metaPath, item.Name + ".json"), JsonConvert.SerializeObject(item, Formatting.Indented));
            if (item.ServiceInstance is IConfigurable configurable)
            {
                Directory.CreateDirectory(_dataPath);
                File.WriteAllText(DataFile(item), JsonConvert.SerializeObject(configurable.GetConfigData(), Formatting.Indented));
            }
            return ActionResult.OK;
        }
    }
}
