namespace sytevel.Common.Data.Abstractions
{
   /// <summary>
   /// Marker for types that can be passed as input (entities, input objects).
   /// </summary>
   public interface IInput
   {
   }
}
