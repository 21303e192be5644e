/*
 * An action that holds an input object and runs through its parameterless Execute method.
 */
namespace sytevel.Common.Core.Xpo
{
    public interface IOnDeletedAction
    {
        object Input { get; }

        void Execute();
    }
}
