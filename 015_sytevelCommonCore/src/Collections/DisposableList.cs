/*
 * A List whose Dispose disposes every element in index order, then empties the list and releases
 * its spare capacity.
 */
namespace sytevel.Common.Core.Collections
{
    using System;
    using System.Collections.Generic;

    public class DisposableList<T> : List<T>, IDisposable
        where T : IDisposable
    {
        /// <summary>
        /// Set at the end of the first full pass, so any later Dispose call does nothing.
        /// </summary>
        private bool isDisposed;

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                foreach (var item in this)
                {
                    item.Dispose();
                }

                this.Clear();
                this.TrimExcess();

                this.isDisposed = true;
            }
        }
    }
}
