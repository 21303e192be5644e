/*
 * Single method contract: GetIdDescriptor returns a string for the implementing object.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportIdDescriptor
   {
      string GetIdDescriptor();
   }
}
