// Namespaces that files import but that hold nothing yet.
namespace KeyboardBacklight.Framework.Extension { }
namespace KeyboardBacklight.Material.Extension { }
namespace KeyboardBacklight.Material.Types { }
namespace KeyboardBacklight.Material.Models.Items { }
namespace KeyboardBacklight.Modules.ExportModule { }
