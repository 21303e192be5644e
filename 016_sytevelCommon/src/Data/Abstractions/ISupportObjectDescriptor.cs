/*
 * Two string-returning methods, GetObjectDescriptor and GetTypeDescriptor, for implementing types.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportObjectDescriptor
   {
      string GetObjectDescriptor();

      string GetTypeDescriptor();
   }
}
