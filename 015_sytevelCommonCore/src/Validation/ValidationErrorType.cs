namespace sytevel.Common.Core.Validation
{
    /// <summary>
    /// 0 ... None<br />
    /// 1 ... Default<br />
    /// 2 ... Information<br />
    /// 3 ... Warning<br />
    /// 4 ... Critical<br />
    /// </summary>
    public enum ValidationErrorType
    {
        /// <summary>
        /// 0
        /// </summary>
        None = 0,

        /// <summary>
        /// 1
        /// </summary>
        Default = 1,

        /// <summary>
        /// 2
        /// </summary>
        Information = 2,

        /// <summary>
        /// 3
        /// </summary>
        Warning = 3,

        /// <summary>
        /// 4
        /// </summary>
        Critical = 4,
    }
}
