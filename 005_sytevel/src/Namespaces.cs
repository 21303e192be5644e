// Namespaces that files of this part import without using anything in them; each holds one type so that
// the imports compile.
namespace sytevel.Server.Core { internal static class ServerCoreNamespace { } }
namespace sytevel.Common.Core.Data { internal static class DataNamespace { } }
namespace sytevel.Common.Core.Xpo.Localization { internal static class LocalizationNamespace { } }
namespace sytevel.Common.Core.Common.Enumerations { internal static class EnumerationsNamespace { } }
namespace sytevel.Common.Abrechnungsdienst.Model.Jobs { internal static class JobsNamespace { } }
