namespace sytevel.Common.Logging.Abstractions
{
    /// <summary>
    /// Resolves services through an abstraction so static code can reach the container.
    /// </summary>
    internal interface IServiceProviderProxy
    {
        /// <summary>
        ///     Gets the <typeparamref name="T">service</typeparamref> from the <see cref="System.IServiceProvider" />.
        /// </summary>
        /// <returns>The <typeparamref name="T">service instance</typeparamref>.</returns>
        T GetService<T>() where T : class;
    }
}
