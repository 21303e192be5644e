namespace sytevel.Client.Core.ui.Controls
{
    /// <summary>
    /// An editor that can offer the alternative values its bound entity holds for the property.
    /// </summary>
    public interface ISupportAlternativeValuesProvider
    {
        bool UseAlternativeValues { get; set; }
        bool ShowNullTextAlways { get; set; }
        bool IsAlternativeValueSelected { get; set; }
    }
}
