/*
 * Single method contract: GetSessionDescriptor returns a string for implementing objects.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportSessionDescriptor
   {
      string GetSessionDescriptor();
   }
}
