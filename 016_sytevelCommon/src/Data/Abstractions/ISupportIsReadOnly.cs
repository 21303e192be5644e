/*
 * IsReadOnly is a method here, not a property, and returns a bool.
 */
namespace sytevel.Common.Data.Abstractions
{
   public interface ISupportIsReadOnly
   {
      bool IsReadOnly();
   }
}
