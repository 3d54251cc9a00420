using System.Collections.Generic;
using System.Linq;
using ZallaTix.Sdk.Interfaces;

namespace ZallaTix.Sdk.Processors
{
    /// <summary>
    /// Picks the transformer by the type asked for (Convert) or by the value's type (Revert).
    /// </summary>
    public class TransformerProcessor
    {
        private readonly IEnumerable<IStringTransformer> _transformers;

        public TransformerProcessor(IEnumerable<IStringTransformer> transformers)
        {
            _transformers = transformers;
        }

        /// <summary>
        /// Default when no transformer for T can process the text.
        /// </summary>
        public T? Convert<T>(string input)
        {
            var transformer = _transformers.FirstOrDefault(t => t.TargetType == typeof(T) && t.CanProcess(input));
            return transformer == null ? default : (T)transformer.Convert(input);
        }

        public string Revert(object value) => _transformers.First(t => t.TargetType == value.GetType()).Revert(value);
    }
}
