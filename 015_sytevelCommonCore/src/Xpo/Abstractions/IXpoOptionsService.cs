/*
 * Declares a single parameterless Configure method, with no result, for implementers.
 */
namespace sytevel.Common.Core.Xpo.Abstractions
{
    public interface IXpoOptionsService
    {
        void Configure();
    }
}
