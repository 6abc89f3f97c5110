// Plain stand-in for the maker's app host SDK SysaLix.Cocoa.SDK (absent): the app base, tray items,
// results, menu commands, log messages, object and project storage. The licence check always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using SysaLix.Cocoa.SDK.Project;
using SysaLix.Common;

namespace SysaLix.Cocoa.SDK
{
    /// <summary>Passed is the same value as OK, NG the same as NG_Product.</summary>
    public enum ResultType
    {
        OK = 0,
        Passed = OK,
        NG_Product = 1,
        NG = NG_Product,
        NG_Material = 2,
        Error = 3,
    }

    public enum MessageLevel { Message, Info, Success, Warning, Error }

    public class LogMessage
    {
        public LogMessage(string source, string content, MessageLevel level)
        {
            Source = source; Content = content; Level = level;
        }
        public DateTime Time { get; } = DateTime.Now;
        public string Source { get; }
        public string Content { get; }
        public MessageLevel Level { get; }
        public override string ToString() => $"{Time:HH:mm:ss} [{Level}] {(string.IsNullOrEmpty(Source) ? "" : Source + ": ")}{Content}";
    }

    /// <summary>A menu entry; Advanced entries belong to the maintenance menu.</summary>
    public class MenuCommand
    {
        public MenuCommand(string command, bool advanced) { Command = command; Advanced = advanced; }
        public string Command { get; }
        public bool Advanced { get; }
    }

    public enum ProcedureControllerStatus { Prepared, Ready, Running, Paused }

    public interface IProcedureController
    {
        event EventHandler StatusChanged;
        ProcedureControllerStatus Status { get; }
        IActionResult StartAutoRun();
        IActionResult StopAutoRun();
        IActionResult SingleRun(bool localMode);
    }

    public interface IInspectionContext { }

    public class TrayItem : IDisposable
    {
        public TrayItem(bool localMode) { LocalMode = localMode; }
        public bool LocalMode { get; }
        public DateTime InTrayTime { get; set; }
        public ResultType ResultType { get; set; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>Settings kept by key.</summary>
    public interface IObjectStorage
    {
        /// <summary>Fills target from the stored object; false when nothing is stored under key.</summary>
        bool Populate(string key, object target);
        void Save(string key, object value);
    }

    /// <summary>One JSON file per key in a folder.</summary>
    public class JsonObjectStorage : IObjectStorage
    {
        public JsonObjectStorage(string folder) { Folder = folder; }
        public string Folder { get; }

        string PathOf(string key) => Path.Combine(Folder, key + ".json");

        public bool Populate(string key, object target)
        {
            if (!File.Exists(PathOf(key))) return false;
            JsonConvert.PopulateObject(File.ReadAllText(PathOf(key)), target,
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            return true;
        }

        public void Save(string key, object value)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }

    /// <summary>What the host window drives; SingleTrayAppBase fills it in.</summary>
    public abstract class AppBase
    {
        protected AppBase(Host host) { Host = host; }

        public Host Host { get; }
        public abstract string Name { get; }
        public bool EnableToolbar { get; set; } = true;
        public virtual IInspectionContext InspectionContext { get; protected set; }

        /// <summary>The licence check of the host. This stand-in has no licence to grant: it always refuses.</summary>
        public virtual IActionResult ValidateLicense() => new ActionResult(-1, "许可证校验失败：本机没有有效的授权");

        public virtual IActionResult Init() => ActionResult.OK;
        public virtual void ShowHardwareConfigDialog() { }
        public virtual IActionResult ProcessCommand(MenuCommand command) => ActionResult.OK;
        public virtual IActionResult<MenuCommand[]> GetMenuCommands() => new ActionResult<MenuCommand[]>(new MenuCommand[0]);
        public abstract Control GetMainDisplay();
        public virtual bool OnKeyPreview(Keys keys, bool keyDown) => false;

        protected abstract IProcedureController InitProcedureController();
        IProcedureController _procedureController;
        public IProcedureController ProcedureController => _procedureController ??= InitProcedureController();

        /// <summary>Raised with each finished tray, for the host's result display.</summary>
        public event EventHandler<TrayItem> ItemInspectionFinished;
        protected void OnItemInspectionFinished(TrayItem item) => ItemInspectionFinished?.Invoke(this, item);

        public IProject CurrentMaterial { get; protected set; }
        public event EventHandler MaterialChanged;
        protected virtual void OnMaterialChanged() => MaterialChanged?.Invoke(this, EventArgs.Empty);

        // The material list of the host window.
        public abstract IEnumerable<string> GetMaterialNames();
        public abstract IActionResult LoadMaterial(string name);
        public abstract IActionResult CreateMaterial(string name);
        public abstract IActionResult EditCurrentMaterial();
        public abstract IActionResult CopyCurrentMaterial(string newName);
    }

    public abstract class SingleTrayAppBase<TConfig, TMaterial> : AppBase where TMaterial : class, IProject, new()
    {
        protected SingleTrayAppBase(Host host) : base(host)
        {
            ProjectStorage = new FolderProjectStorage(Path.Combine(Environment.CurrentDirectory, "Data", "Projects"));
        }

        public FolderProjectStorage ProjectStorage { get; }

        TConfig _appConfig;
        public TConfig AppConfig => _appConfig ??= InitAppConfig();
        protected abstract TConfig InitAppConfig();

        public virtual IActionResult<DialogResult> ShowProjectEditForm(IProject project) => new ActionResult<DialogResult>(DialogResult.OK);

        public override IEnumerable<string> GetMaterialNames() => ProjectStorage.GetNames();

        /// <summary>Reads the material's JSON, lets it restore its own files and makes it current.</summary>
        public override IActionResult LoadMaterial(string name)
        {
            var material = ProjectStorage.Read<TMaterial>(name);
            if (material == null) return new ActionResult(-1, $"物料[{name}]不存在");
            var restored = material.Restore(ProjectStorage);
            if (!restored.Success) return restored;
            (CurrentMaterial as IDisposable)?.Dispose();
            CurrentMaterial = material;
            OnMaterialChanged();
            return ActionResult.OK;
        }

        public override IActionResult CreateMaterial(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || GetMaterialNames().Contains(name)) return new ActionResult(-1, "物料名称无效或重复");
            return EditAndSave(new TMaterial { Name = name });
        }

        public override IActionResult EditCurrentMaterial()
        {
            if (CurrentMaterial == null) return new ActionResult(-1, "未加载物料");
            // The edit works on a copy: a refused or cancelled edit leaves the loaded material as it was.
            var copy = (TMaterial)CurrentMaterial.Clone();
            var result = EditAndSave(copy);
            if (!result.Success)
            {
                (copy as IDisposable)?.Dispose();
                return result;
            }
            (CurrentMaterial as IDisposable)?.Dispose();
            CurrentMaterial = copy;
            OnMaterialChanged();
            return result;
        }

        /// <summary>Saves a clone of the current material under a new name.</summary>
        public override IActionResult CopyCurrentMaterial(string newName)
        {
            if (CurrentMaterial == null) return new ActionResult(-1, "未加载物料");
            if (string.IsNullOrWhiteSpace(newName) || GetMaterialNames().Contains(newName)) return new ActionResult(-1, "物料名称无效或重复");
            return CurrentMaterial.Clone(newName).Save(ProjectStorage);
        }

        IActionResult EditAndSave(TMaterial material)
        {
            var edit = ShowProjectEditForm(material);
            if (!edit.Success || edit.Data != DialogResult.OK) return new ActionResult(-1, "用户取消");
            var valid = material.ValidateData();
            if (!valid.Success) return valid;
            return material.Save(ProjectStorage);
        }
    }
}

namespace SysaLix.Cocoa.SDK.Project
{
    public interface IProject
    {
        string Name { get; set; }
        IActionResult Save(IProjectStorage projectStorage);
        IActionResult Restore(IProjectStorage projectStorage);
        IActionResult ValidateData();
        IProject Clone(string newName = null);
    }

    public interface IProjectStorage
    {
        /// <summary>The path of a file that belongs to the project (its folder is created).</summary>
        string GetFilePath(IProject project, string fileName);
    }

    /// <summary>One folder per project under Root, holding project.json and the project's files.</summary>
    public class FolderProjectStorage : IProjectStorage
    {
        public const string ProjectFile = "project.json";

        public FolderProjectStorage(string root) { Root = root; }
        public string Root { get; }

        public string GetFilePath(IProject project, string fileName)
        {
            var folder = Path.Combine(Root, project.Name);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        public IEnumerable<string> GetNames()
            => Directory.Exists(Root)
                ? Directory.GetDirectories(Root).Where(d => File.Exists(Path.Combine(d, ProjectFile))).Select(Path.GetFileName).OrderBy(d => d).ToArray()
                : new string[0];

        public T Read<T>(string name) where T : class, IProject
        {
            var file = Path.Combine(Root, name, ProjectFile);
            if (!File.Exists(file)) return null;
            var project = JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
            project.Name = name;
            return project;
        }

        public void Write(IProject project)
            => File.WriteAllText(GetFilePath(project, ProjectFile), JsonConvert.SerializeObject(project, Formatting.Indented));
    }
}

namespace SysaLix.Cocoa.Default
{
    using SysaLix.Cocoa.SDK.Project;

    /// <summary>A project saved as JSON; subclasses add their own files before calling Save.</summary>
    public abstract class DefaultProjectBase : IProject, IDisposable
    {
        public string Name { get; set; }

        public virtual IActionResult Save(IProjectStorage projectStorage)
        {
            if (!(projectStorage is FolderProjectStorage folder)) return new ActionResult(-1, "不支持的项目存储");
            folder.Write(this);
            return ActionResult.OK;
        }

        /// <summary>The JSON is read when the project is created; here only the subclass's files are left.</summary>
        public virtual IActionResult Restore(IProjectStorage projectStorage) => ActionResult.OK;

        public virtual IActionResult ValidateData() => ActionResult.OK;

        public virtual void Dispose() { }

        public abstract IProject Clone(string newName = null);
    }
}
