using System;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Processors
{
    /// <summary>
    /// Takes text that starts with "YAQR" and has more after it.
    /// </summary>
    public class CpqrTransformer : IStringTransformer
    {
        private const string Prefix = "YAQR";

        public Type TargetType => typeof(Cpqr);

        public bool CanProcess(string input) => input != null && input.Length > Prefix.Length && input.StartsWith(Prefix, StringComparison.Ordinal);

        public object Convert(string input) => new Cpqr { Payload = input };

        public string Revert(object value) => ((Cpqr)value).Payload;
    }
}
