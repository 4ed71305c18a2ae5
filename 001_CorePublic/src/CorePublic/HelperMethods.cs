/*
 * Holds a process-wide debug flag that starts false and is set to true only when the static
 * constructor's call to SetDebugging survives compilation; DebugMode exposes it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows.Forms;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace RENLAVIA.CorePublic;
public static class HelperMethods {
    private static bool debugging = false;

    static HelperMethods() => SetDebugging();

    public static bool DebugMode => IsRunningInDebugMode();

    private static bool IsRunningInDebugMode() => debugging;

    /// <summary>
    /// Calls to a Conditional("DEBUG") method are omitted wherever the DEBUG symbol is undefined,
    /// so release builds leave debugging false.
    /// </summary>
    [Conditional("DEBUG")]
    static void SetDebugging() {
        debugging = true;
    }
}
