/*
 * Holds no settings: the class declares only an empty parameterless constructor.
 */
namespace sytevel.Service.SYREVAN.Settings
{
    public class SYREVANSettings
    {
        public SYREVANSettings()
        {

        }
    }
}
