namespace sytevel.Common.Core.Xpo
{
    public abstract partial class XPBaseEntity
    {
        /// <summary>
        /// Whole-object validation, run before saving: first the metadata rules and the checks of
        /// ValidateLegacy overrides, then the registered validation rules. Either part throws on an
        /// error.
        /// </summary>
        public void Validate()
        {
            ValidateLegacy();
            this.ValidateObject();
        }
    }
}
