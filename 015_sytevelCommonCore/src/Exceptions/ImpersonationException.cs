/*
 * Win32Exception subtype whose only constructor takes an existing Win32Exception.
 */
namespace sytevel.Common.Core.Exceptions
{
    public class ImpersonationException : System.ComponentModel.Win32Exception
    {
        public ImpersonationException(System.ComponentModel.Win32Exception win32Exception)
        {
           
        }
    }
}
