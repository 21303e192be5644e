/*
 * Internal contract for objects that produce a real Attribute instance on request.
 */
using System;

namespace sytevel.Common.Core.Xpo.DataAnnotations.Native
{
    /// <summary>
    /// IAttributeProxy
    /// </summary>
    internal interface IAttributeProxy
    {
        Attribute CreateRealAttribute();
    }
}
