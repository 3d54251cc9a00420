#if !MICROSOFT_CODEANALYSIS_EMBEDDEDATTRIBUTE_INCLUDED
using System;

namespace Microsoft.CodeAnalysis;

/// <summary>
/// Used to mark a type that is not exposed to the public as an API.
/// While this type will be added to your project, users should never consume it outside of your project.
/// </summary>
internal sealed class EmbeddedAttribute : Attribute;
#endif
