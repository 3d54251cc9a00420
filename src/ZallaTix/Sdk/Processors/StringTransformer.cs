/*
 * Converts scanned text to string: it accepts any non-null input, trims surrounding whitespace on
 * Convert and casts back unchanged on Revert, so " abc " becomes "abc".
 */
using System;
using ZallaTix.Sdk.Interfaces;

namespace ZallaTix.Sdk.Processors
{
    public class StringTransformer : IStringTransformer
    {
        public Type TargetType => typeof(string);

        public bool CanProcess(string input) => input != null;

        public object Convert(string input) => input.Trim();

        public string Revert(object value) => (string)value;
    }
}
