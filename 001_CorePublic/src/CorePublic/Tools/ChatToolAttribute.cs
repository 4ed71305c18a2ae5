namespace RENLAVIA.CorePublic.Tools;

using System;

/// <summary>
/// Methods only, once each; both flags default to true, so read-only or thread-free tools must opt
/// out.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public sealed class ChatToolAttribute : Attribute
{
	/// <summary>
	/// True if the tool changes document or runtime state (geometry added/modified/deleted).
	/// Pure readers like list/measure must set this to false.
	/// </summary>
	public bool Mutates { get; set; } = true;

	/// <summary>
	/// True if the tool requires Rhino's main thread for execution.
	/// </summary>
	public bool MainThread { get; set; } = true;
}
