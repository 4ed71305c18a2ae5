/*
 * Assembly-level marker attribute with no data, applicable at most once.
 */
namespace RENLAVIA.CorePublic.Tools;

using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public sealed class AioliToolAssemblyAttribute : Attribute { public AioliToolAssemblyAttribute() { } }
