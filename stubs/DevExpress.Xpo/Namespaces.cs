// Stands in for DevExpress XPO: namespaces that suite files import without calling anything in them;
// each holds one type so that the imports compile.
namespace DevExpress.Xpo.Generators { public static class GeneratorsNamespace { } }
namespace DevExpress.Xpo.Providers { public static class ProvidersNamespace { } }
namespace DevExpress.Xpo.Exceptions { public static class ExceptionsNamespace { } }
namespace DevExpress.Data { public static class DataNamespace { } }
namespace DevExpress.Data.Helpers { public static class HelpersNamespace { } }
