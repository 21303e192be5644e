namespace sytevel.Common.Logging
{
    /// <summary>
    /// Justification texts for suppressed code analysis messages.
    /// </summary>
    internal static class Justification
    {
        public const string DesignPattern = "Follows the design pattern of the surrounding framework.";
    }
}
