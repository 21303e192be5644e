/*
 * Left-pads a hex string with zeros to 32 digits, so "1A" parses as a Guid ending in 1a.
 */
using System;

namespace sytevel.Asello.Client.Extensions
{
    public static class StringExtensions
    {
        public static Guid ToPseudoGuid(this string input)
        {
            return new Guid(input.PadLeft(32, '0'));
        }    
    }
}
