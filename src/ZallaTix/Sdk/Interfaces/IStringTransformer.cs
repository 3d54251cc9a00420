/*
 * Converts between a string and a TargetType value, guarded by CanProcess.
 */
using System;

namespace ZallaTix.Sdk.Interfaces
{
    public interface IStringTransformer
    {
        bool CanProcess(string input);
        object Convert(string input);
        string Revert(object value);
        Type TargetType { get; }
    }
}
