// Stand-in for the maker's SysaLix.Service library (absent): the service contracts, attributes and
// base classes that services are written against.
using System;
using System.Threading;
using SysaLix.Common;

namespace SysaLix.Service
{
    public enum ServiceState { Stopped, Starting, Running, Stopping }

    public enum MessageLevel { Message, Information, Success, Warning, Error }

    public class LogMessage
    {
        public LogMessage(string content, MessageLevel level) { Content = content; Level = level; }
        public string Content { get; }
        public MessageLevel Level { get; }
    }

    public interface IServiceComponent : IDisposable
    {
        IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken);
        IRoleInterface GetInterface(Type interfaceType);
        Type[] RoleInterfaces { get; }
        RoleDependent[] DependencyInterface { get; }
    }

    /// <summary>Marks an interface that a service offers to other services and to the app.</summary>
    public interface IRoleInterface { }

    public interface IConfigData { }

    public abstract class ConfigDataBase : IConfigData { }

    public interface IConfigurable
    {
        IConfigData GetConfigData();
        IActionResult ApplyConfigData();
    }

    public interface IControlPanel
    {
        IActionResult ShowControlPanel(ServiceContext context);
    }

    /// <summary>A role another service must fill: Id is the slot, Type the interface asked for.</summary>
    public class RoleDependent
    {
        public RoleDependent(string id, string name, string description, Type type)
        {
            Id = id; Name = name; Description = description; Type = type;
        }
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceProviderAttribute : Attribute
    {
        public ServiceProviderAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ProviderVersionAttribute : Attribute
    {
        public ProviderVersionAttribute(string version) { Version = version; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceVersionAttribute : Attribute
    {
        public ServiceVersionAttribute(string version) { Version = version; }
        public string Version { get; }
    }

    /// <summary>Creates the service of one kind; found by its [ServiceProvider] name.</summary>
    public abstract class ServiceProvider
    {
        public abstract IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem);
    }

    public abstract class ServiceComponentBase : IServiceComponent
    {
        public Type[] RoleInterfaces { get; protected set; } = new Type[0];
        public RoleDependent[] DependencyInterface { get; protected set; } = new RoleDependent[0];

        public abstract IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken);

        public virtual IRoleInterface GetInterface(Type interfaceType) => this as IRoleInterface;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>What a running service sees of its container item.</summary>
    public class ServiceContext
    {
        readonly ContainerItem _item;

        public ServiceContext(ContainerItem item) { _item = item; }

        public void ReportStatus(ServiceState state) => _item.SetState(state);

        public void OutputMessage(string content, MessageLevel level = MessageLevel.Message)
            => _item.Container.OnMessage(_item, new LogMessage(content, level));

        /// <summary>The service bound to the role slot in this item's dependencies, as T.</summary>
        public IActionResult<T> GetRole<T>(string roleId) where T : class
        {
            if (!_item.Dependencies.TryGetValue(roleId, out var name) || string.IsNullOrEmpty(name))
                return new ActionResult<T>(-1, $"服务[{_item.Name}]未配置依赖[{roleId}]");
            var target = _item.Container.Find(name);
            if (target?.ServiceInstance == null)
                return new ActionResult<T>(-1, $"依赖服务[{name}]不存在");
            var role = target.ServiceInstance.GetInterface(typeof(T)) as T;
            return role == null ? new ActionResult<T>(-1, $"服务[{name}]不提供{typeof(T).Name}") : new ActionResult<T>(role);
        }
    }
}
